/*
 * Plain data classes for a personal photo frame: an id, integer style and picture-material list, a
 * report form adding a source type, and a serializable save form holding style as a string.
 */
using System;
using System.Collections.Generic;

namespace Hotfix.Standard.UI.Interactive
{
    public class PersonalPhotoFrameReport : PersonalPhotoFrameInfo
    {
        public int sourceType;
    }

    public class PersonalPhotoFrameInfo
    {
        public int id;
        public int style;
        public List<PhotoMaterailInfo> pic;
    }

    [Serializable]
    public class PhotoFrameSaveInfo
    {
        public string style;
        public List<PhotoMaterailInfo> pic;
    }

    [Serializable]
    public class PhotoMaterailInfo
    {
        public int index;
        public string material_id;
        public string collection_id;
        public string nft_info;
    }
}
