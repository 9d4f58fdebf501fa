/*
 * Maps type names read from a serialized stream onto local types: one exact name becomes Type, and
 * two marker substrings pick KeystoreLLVs or its nested LLVLicense struct. Names matching none of
 * the checks return null.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters.Binary;

namespace PDCViewerShellExt.Handlers
{
#pragma warning disable 1591
    internal sealed class LicenseSerializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;
            // The two-marker check runs before the prefix check, so a name matching both binds to
            // KeystoreLLVs rather than LLVLicense.
            if (typeName == DecryptStrings.StringType41)
                typeToDeserialize = typeof(Type);
            else if(typeName.Contains(DecryptStrings.StringType45) && typeName.Contains(DecryptStrings.StringType50))
                typeToDeserialize = typeof(PDCFileUtils.KeystoreLLVs);
            else if (typeName.StartsWith(DecryptStrings.StringType45))
                typeToDeserialize = typeof(PDCFileUtils.KeystoreLLVs.LLVLicense);
            return typeToDeserialize;
        }
    }

#pragma warning restore 1591
}
