// Stand-in of the vote count reply of the poster vote service, read from its JSON.
namespace Unsafe.Standard
{
    public class VoteNumResponse
    {
        public int code;
        public VoteNumData data;

        public class VoteNumData
        {
            public long vote_num;
            public bool voted;
        }
    }
}
