/*
 * Reads an XML file, whose path comes from a resource string, into arrays that describe which
 * applications to check and what to check for each. LoadXML first fills arrCheckAppRuns from the
 * children of the first CheckAppRuns element. It then builds one CheckApplication per Application
 * element, each holding an array of checks whose concrete class is picked by the Check element's
 * Type attribute. Any error is swallowed and reported as a false return, so callers should test
 * the result before reading the arrays, which may be partly filled after a failure.
 */
using System;
using System.Xml;
namespace Troubleshooter
{
    /// <summary>
    /// A name/process pair read from one child of the CheckAppRuns element; being a struct, its
    /// array slots exist after Array.Resize and are filled in place.
    /// </summary>
    public struct CheckAppRuns
    {
        public string strAppName;
        public string strProcess;
    }
      
    public class TroubleshooterXML  // class used to declare Xml structure for Dataholding
    {
        /// <summary>
        /// Null until LoadXML runs; Array.Resize on a null array allocates a new one of the
        /// requested size.
        /// </summary>
        public CheckAppRuns[] arrCheckAppRuns;
        public CheckApplication[] arrAppToCheck;

        public bool LoadXML()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources referenced by the document are not fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(Properties.Resources.strXMLName);
                // Only the first CheckAppRuns element is read; if there is none, using the result
                // throws and LoadXML returns false.
                XmlNode node = doc.GetElementsByTagName("CheckAppRuns")[0];
                // Every child node, including an XML comment, gets a slot and must carry Name and
                // Process attributes, or the attribute lookup throws.
                Array.Resize(ref arrCheckAppRuns, node.ChildNodes.Count);
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    arrCheckAppRuns[i].strAppName = node.ChildNodes[i].Attributes["Name"].Value;
                    arrCheckAppRuns[i].strProcess = node.ChildNodes[i].Attributes["Process"].Value;
                }
                // Matches Application elements at any depth in the document, not only direct
                // children of the root.
                XmlNodeList nodeList = doc.GetElementsByTagName("Application");
                Array.Resize(ref arrAppToCheck, nodeList.Count);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    node = nodeList[i];
                    arrAppToCheck[i] = new CheckApplication();
                    arrAppToCheck[i].strName = node.Attributes["Name"].Value;
                    // The descendant axis also picks up Check elements nested deeper inside this
                    // Application, in document order.
                    XmlNodeList nl = node.SelectNodes("descendant::Check");
                    // One slot per Check element; a Type other than the three handled below leaves
                    // its slot null.
                    Array.Resize(ref arrAppToCheck[i].arrChecks, nl.Count);
                    for (int j = 0; j < nl.Count; j++)
                    {
                        node = nl[j];
                        // The comparison is exact and case-sensitive, so "registry" matches no
                        // branch.
                        if (node.Attributes["Type"].Value == "Registry")
                        {
                            RegistryCheck check = new RegistryCheck();
                            check.strName = node.Attributes["Name"].Value;
                            check.strType = node.Attributes["Type"].Value;
                            XmlNodeList nlist = node.SelectNodes("descendant::Regkey");
                            Array.Resize(ref check.arrKeys, nlist.Count);
                            for (int k = 0; k < nlist.Count; k++)
                            {
                                XmlNode curNode = nlist[k];
                                check.arrKeys[k] = new RegistryKeyCheck();
                                check.arrKeys[k].strName = curNode.Attributes["Name"].Value;
                                check.arrKeys[k].strKey = curNode.Attributes["Key"].Value;
                                XmlNodeList list = curNode.SelectNodes("descendant::Value");
                                Array.Resize(ref check.arrKeys[k].arrValues, list.Count);
                                for (int l = 0; l < list.Count; l++)
                                {
                                    check.arrKeys[k].arrValues[l] = new RegValueCheck();
                                    check.arrKeys[k].arrValues[l].strName = list[l].Attributes["Name"].Value;
                                    check.arrKeys[k].arrValues[l].strType = list[l].Attributes["Type"].Value;
                                    check.arrKeys[k].arrValues[l].strDefValue = list[l].Attributes["Default"].Value;
                                    // bool.Parse takes "true" or "false" in any letter case; other
                                    // text throws FormatException, and a missing attribute throws
                                    // on .Value, both ending in a false return.
                                    check.arrKeys[k].arrValues[l].bIsCritical = bool.Parse(list[l].Attributes["Critical"].Value);
                                    check.arrKeys[k].arrValues[l].bContinueOnError = bool.Parse(list[l].Attributes["ContinueOnError"].Value);
                                    check.arrKeys[k].arrValues[l].strErrorText = list[l].Attributes["Error"].Value;
                                    check.arrKeys[k].arrValues[l].bKeepVal = bool.Parse(list[l].Attributes["Keep"].Value);
                                    check.arrKeys[k].arrValues[l].bCheckValue = bool.Parse(list[l].Attributes["CheckValue"].Value);
                                }
                            }
                            // The check is stored only after all its keys are built, so a failure
                            // partway leaves this slot null.
                            arrAppToCheck[i].arrChecks[j] = check;
                        }
                        else if (node.Attributes["Type"].Value == "FS")
                        {
                            FSCheck check = new FSCheck();
                            check.strName = node.Attributes["Name"].Value;
                            check.strType = node.Attributes["Type"].Value;
                            XmlNodeList nlist = node.SelectNodes("descendant::Folder");
                            Array.Resize(ref check.arrFolders, nlist.Count);
                            for (int k = 0; k < nlist.Count; k++)
                            {
                                XmlNode curNode = nlist[k];
                                check.arrFolders[k] = new FolderCheck();
                                check.arrFolders[k].strName = curNode.Attributes["Name"].Value;
                                check.arrFolders[k].strPath = curNode.Attributes["Path"].Value;
                                // The search is relative to the current Folder, but as a
                                // descendant search it means a Folder nested inside another has
                                // its File elements listed under both.
                                XmlNodeList list = curNode.SelectNodes("descendant::File");
                                Array.Resize(ref check.arrFolders[k].arrFiles, list.Count);
                                for (int l = 0; l < list.Count; l++)
                                {
                                    check.arrFolders[k].arrFiles[l] = new FileCheck();
                                    check.arrFolders[k].arrFiles[l].strName = list[l].Attributes["Name"].Value;
                                    check.arrFolders[k].arrFiles[l].bIsCritical = bool.Parse(list[l].Attributes["Critical"].Value);
                                    check.arrFolders[k].arrFiles[l].bContinueOnError = bool.Parse(list[l].Attributes["ContinueOnError"].Value);
                                    check.arrFolders[k].arrFiles[l].strErrorText = list[l].Attributes["Error"].Value;
                                }
                            }
                            arrAppToCheck[i].arrChecks[j] = check;
                        }

                        else if (node.Attributes["Type"].Value == "ObjCreation")
                        {
                            ObjectCreationCheck check = new ObjectCreationCheck();
                            check.strName = node.Attributes["Name"].Value;
                            check.strType = node.Attributes["Type"].Value;
                            // Each Object element names a ProgID together with the same
                            // error-handling flags used for registry values and files.
                            XmlNodeList nlist = node.SelectNodes("descendant::Object");
                            Array.Resize(ref check.arrObjects, nlist.Count);
                            for (int k = 0; k < nlist.Count; k++)
                            {
                                XmlNode curNode = nlist[k];
                                check.arrObjects[k] = new ObjectCheck();
                                check.arrObjects[k].strName = curNode.Attributes["Name"].Value;
                                check.arrObjects[k].strProgID = curNode.Attributes["ProgID"].Value;
                                check.arrObjects[k].strErrorText = curNode.Attributes["Error"].Value;
                                check.arrObjects[k].bIsCritical = bool.Parse(curNode.Attributes["Critical"].Value);
                                check.arrObjects[k].bContinueOnError = bool.Parse(curNode.Attributes["ContinueOnError"].Value);
                            }
                            arrAppToCheck[i].arrChecks[j] = check;
                        }    
                    }
                }                
            }
            catch (Exception)
            {
                return false;
            }
            // Reached only when every element and attribute was read without throwing.
            return true;

        }

    }
}
