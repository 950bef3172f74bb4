/*
 * Plain data classes describing what to verify for each application: registry values, files in
 * folders, and COM objects that must be creatable. These are grouped as Check subclasses under a
 * CheckApplication. Check.strType is the tag the main form compares with "Registry", "FS" or
 * "ObjCreation" before casting, so the tag and the subclass must agree.
 */
using System;

namespace Troubleshooter
{
    /// <summary>
    /// strType is compared case-insensitively with "string" or "dword" when a value is rewritten.
    /// strDefValue may hold $name$ placeholders, which are expanded before comparing or writing.
    /// </summary>
    public class RegValueCheck
    {
        public string strName;
        public string strType;
        public string strDefValue;
        public bool bIsCritical;
        public bool bContinueOnError;
        public bool bCheckValue;
        /// <summary>
        /// When set, the value read is kept for later placeholders under an
        /// "application|check|key|value" name.
        /// </summary>
        public bool bKeepVal;
        public string strErrorText;
    }
    //Registry Key for check
    public class RegistryKeyCheck
    {
        public string strName;
        /// <summary>
        /// A full registry path beginning with the root name, as Registry.GetValue and SetValue
        /// expect.
        /// </summary>
        public string strKey;
        public RegValueCheck[] arrValues;
    }
    //General class for checks
    public class Check
    {
        public string strName;
        public string strType;
    }
    //Registry check
    public class RegistryCheck : Check
    {
        public RegistryKeyCheck[] arrKeys; //Array with keys
    }
    //File for check
    public class FileCheck
    {
        public string strName;
        public bool bIsCritical;
        public bool bContinueOnError;
        public string strErrorText;
    }
    //Folder for check
    public class FolderCheck
    {
        public string strName;
        public string strPath;
        /// <summary>
        /// Placeholders are expanded once, and each file name is appended after a backslash.
        /// </summary>
        public FileCheck[] arrFiles;
    }
    //File system for check
    public class FSCheck : Check
    {
        public FolderCheck[] arrFolders;
    }
    //object for check 
    public class ObjectCheck
    {
        public string strName;
        /// <summary>
        /// Passed to Type.GetTypeFromProgID, so it must name a registered COM class.
        /// </summary>
        public string strProgID;
        public bool bIsCritical;
        public bool bContinueOnError;
        public string strErrorText;
    }
    //ObjectCreation check
    public class ObjectCreationCheck : Check
    {
        public ObjectCheck[] arrObjects;
    }
    //Application
    public class CheckApplication
    {
        public string strName;
        public Check[] arrChecks;
    }
}
