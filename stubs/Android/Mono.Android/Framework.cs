// Stand-in for Mono.Android's Android.Manifest and Android.Resource: the platform's permission
// names and framework resource ids (with the platform's values). Not served here.
namespace Android
{
    public static class Manifest
    {
        /// <summary>
        /// Only nine permission names are defined here, while Mono.Android's Manifest.Permission
        /// has a constant for every platform permission, so code using any other name will not
        /// compile against this stub.
        /// </summary>
        public static class Permission
        {
            public const string WriteSettings = "android.permission.WRITE_SETTINGS";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string WriteContacts = "android.permission.WRITE_CONTACTS";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string CallPhone = "android.permission.CALL_PHONE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Text1 = 16908308;
            public const int Text2 = 16908309;
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleListItem2 = 17367044;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public static class Attribute
        {
            public const int SelectableItemBackground = 16843534;
        }
    }
}
