using System;
using TabCommon;
using TabCommon.Settings;

namespace IrasDisplayLauncher
{
    /// <summary>
    /// This device's identity: an id made once and kept as AppID in the settings, and the machine
    /// name.
    /// </summary>
    public class IDProvider : IIDProvider
    {
        private string m_id;

        public string GetID()
        {
            if (m_id == null)
            {
                using (var settings = new AppSettings(new UserAppDataFolderProvider()))
                {
                    if (string.IsNullOrEmpty(settings.AppID))
                    {
                        settings.AppID = Guid.NewGuid().ToString();
                        settings.SaveSettings();
                    }
                    m_id = settings.AppID;
                }
            }
            return m_id;
        }

        public string GetName()
        {
            return Environment.MachineName;
        }
    }
}
