// Stand-in of the app's run environment setting (Baidu.Meta.MCK.Environment.Protocol).
namespace Baidu.Meta.MCK.Environment.Protocol
{
    public enum RunEnvironment
    {
        Local,
        Dev,
        TEST,
        TEST_SANDBOX,
        TestOne,
        AutoTest,
        AUDIT,
        AUDIT_SANDBOX,
        ONLINE,
    }
}
