/*
 * Defines a serializable keystore made of a machine ID, a password value and a list of license
 * records. Each record is a struct with publisher, customer, credential, validity and registration
 * fields, and it can render itself as text by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace PDCViewerShellExt.PDCFileUtils
{
    //LLV
    [Serializable]
    public class KeystoreLLVs
    {
        public UInt32 MachineID = 0;
        public UInt32 KeystorePassword = 0;
        public List<LLVLicense> records = null;

        public KeystoreLLVs()
        {
            // The constructor replaces the null initializer, so a constructed keystore always
            // starts with an empty, non-null list.
            records = new List<LLVLicense>();
        }

        [Serializable]
        public struct LLVLicense
        {
            public string Version;
            public int WriterID;
            public string PublisherInfo;
            public string PublisherName;
            public string PublisherEmail;
            public string CustomerInfo;
            public string UserName;
            public string Password;
            public string ServerURL;
            public string RealUserName;
            public string RealUserCompany;
            public string RealUserEmail;
            public string ClientCode;
            public int Validity;
            public DateTime RegisteredAt;
            public DateTime RegisteredAtLocal;
            public int LicenseUserID;
            
            public string DescribeFields()
            {
                var t = this.GetType();

                var fields = t.GetFields();
                var props = t.GetProperties();
                var self = this;
                var dict = new Dictionary<string, object>();

                // Fields are read first and properties second, so a property sharing a field's
                // name would overwrite it in the dictionary; this struct declares no properties,
                // so only its public fields appear.
                Array.ForEach(fields, fi => dict[fi.Name] = fi.GetValue(self));
                Array.ForEach(props, pi => dict[pi.Name] = pi.GetValue(self, null));

                // Joining a dictionary uses each pair's ToString, e.g. "[WriterID, 5]", with the
                // separator placed between pairs.
                return string.Join(DecryptStrings.StringType105, dict);
            }
        }
    }
}
