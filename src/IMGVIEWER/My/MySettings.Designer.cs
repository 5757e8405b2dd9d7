using Microsoft.VisualBasic.CompilerServices;
using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace IMGVIEWER.My
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class MySettings : global::System.Configuration.ApplicationSettingsBase
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        public MySettings()
        {
        }

        private static bool AddedHandler = false;

        private static MySettings defaultInstance = (MySettings)SettingsBase.Synchronized(new MySettings());

        private static object AddedHandlerLockObject = RuntimeHelpers.GetObjectValue(new object());

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private static void AutoSaveSettings(object sender, System.EventArgs e)
        {
            if (MyProject.Application.SaveMySettingsOnExit)
            {
                MySettingsProperty.Settings.Save();
            }
        }

        public static MySettings Default
        {
            get
            {
                if (!AddedHandler)
                {
                    object lockObject = AddedHandlerLockObject;
                    lock (lockObject)
                    {
                        if (!AddedHandler)
                        {
                            MyProject.Application.Shutdown += AutoSaveSettings;
                            AddedHandler = true;
                        }
                    }
                }

                return defaultInstance;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string last_image
        {
            get
            {
                return ((string)this["last_image"]);
            }
            set
            {
                this["last_image"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string jpg
        {
            get
            {
                return ((string)this["jpg"]);
            }
            set
            {
                this["jpg"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string jpeg
        {
            get
            {
                return ((string)this["jpeg"]);
            }
            set
            {
                this["jpeg"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string bmp
        {
            get
            {
                return ((string)this["bmp"]);
            }
            set
            {
                this["bmp"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string gif
        {
            get
            {
                return ((string)this["gif"]);
            }
            set
            {
                this["gif"] = value;
            }
        }
        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string png
        {
            get
            {
                return ((string)this["png"]);
            }
            set
            {
                this["png"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string ico
        {
            get
            {
                return ((string)this["ico"]);
            }
            set
            {
                this["ico"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string deleteimage
        {
            get
            {
                return ((string)this["deleteimage"]);
            }
            set
            {
                this["deleteimage"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string moveimg
        {
            get
            {
                return ((string)this["moveimg"]);
            }
            set
            {
                this["moveimg"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string locationmove
        {
            get
            {
                return ((string)this["locationmove"]);
            }
            set
            {
                this["locationmove"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string renamename
        {
            get
            {
                return ((string)this["renamename"]);
            }
            set
            {
                this["renamename"] = value;
            }
        }

        [DefaultSettingValueAttribute("")]
        [UserScopedSettingAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string song
        {
            get
            {
                return ((string)this["song"]);
            }
            set
            {
                this["song"] = value;
            }
        }
    }
}
