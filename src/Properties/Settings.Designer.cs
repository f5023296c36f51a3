namespace ZalbeLor.Properties {
    /// <summary>
    ///   The program's user-scoped settings, saved between runs.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection ValidSSIDList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ValidSSIDList"]));
            }
            set {
                this["ValidSSIDList"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastIdentifiedLoginUrl {
            get {
                return ((string)(this["LastIdentifiedLoginUrl"]));
            }
            set {
                this["LastIdentifiedLoginUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastIdentifiedLogoutUrl {
            get {
                return ((string)(this["LastIdentifiedLogoutUrl"]));
            }
            set {
                this["LastIdentifiedLogoutUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0001-01-01")]
        public global::System.DateTime LoginUrlObtainedTimestamp {
            get {
                return ((global::System.DateTime)(this["LoginUrlObtainedTimestamp"]));
            }
            set {
                this["LoginUrlObtainedTimestamp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0001-01-01")]
        public global::System.DateTime LogoutUrlObtainedTimestamp {
            get {
                return ((global::System.DateTime)(this["LogoutUrlObtainedTimestamp"]));
            }
            set {
                this["LogoutUrlObtainedTimestamp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0001-01-01")]
        public global::System.DateTime LastAppUpdateDecline {
            get {
                return ((global::System.DateTime)(this["LastAppUpdateDecline"]));
            }
            set {
                this["LastAppUpdateDecline"] = value;
            }
        }
    }
}
