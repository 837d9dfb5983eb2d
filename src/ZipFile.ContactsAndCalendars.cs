/*
 * Turns the contact and calendar XML entries of an .OLK archive into mailbox items, both in a
 * first full pass and later on demand for one item at a time. CreateContacts and CreateCalendars
 * read an entry's byte range from the caller's open stream and resolve its folder with FindFolder.
 * They then record a ZipFileObjectEntry in m_objFolderWiseList under that folder ID, together with
 * a table of item IDs; for contacts, that table maps each ID to the contact's 1-based position.
 * CreateContactOnDemand and CreateCalendarOnDemand later open the archive by FileName, reread the
 * same range and rebuild one item from it. ProcessingSingleNode copies one contact element's
 * fields for both contact paths. Every method checks m_bStopProcess first and logs errors through
 * m_objLogFile instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TORTEZA;
using TORTEZA.SysMessagingItems;
using TORTEZA.OLMReader;
using TORTEZA.Logger;
using System.Xml;
using System.Security.Cryptography;
using System.IO;
using TORTEZA.SysReader2Helper;
using TORTEZA.MailExaminerCommon;


namespace TORTEZA.OLMReader
{
    /// <summary>
    /// Title         :   Class containing methods for handling partial zip(.OLK) file data.
    /// Description   :   This class contain methods for getting .OLK file entries
    /// </summary>
    public partial class ZipFile
    {
        /// <summary>
        /// Parses the contact entry described by m_objContactXML from the caller's stream, which it
        /// reads but never closes. Each contact element becomes a ContactItem that is passed to
        /// contactFoundHandler. Its unique ID is mapped to its 1-based position, so
        /// CreateContactOnDemand can find the same element again. When the whole text parses, the
        /// file is then registered in m_objFolderWiseList. When it does not, the split fallback
        /// raises the items and returns before that step.
        /// </summary>
        public void CreateContacts(FileStream p_objZipFileStream)
        {
            string METHOD_NAME = "CreateContacts";
            int nItemCount = 0;
            Hashtable objIDs = null;
            string directoryPath;
            XmlDocument contactXMLDOC = null;
            ContactID objContactId = null;
            ContactItem objContact = null;
            FolderID objParent_Folder_Id = null;
            FolderID objContactFolderId = null;
            ArrayList arrContactXML = null;
            string strContactContentBuilder = null;
            ObjectList objObjectList = null;
            XmlNodeList objNodeListContact;
            string strUniqueID = null;
            string strEntryID;
            string strFolderPath;
            string strContactFolderPath = null;
            XmlDocument newContactXML = null;
            string strKey;
            ZipFileObjectEntry objZipFileObjEntry=null;
            try
            {
                if (m_bStopProcess) return;
                // readData returns the text between the entry's start and end offsets. Null or
                // empty text means there is nothing to parse, so nothing is raised or registered.
                strContactContentBuilder = readData(p_objZipFileStream, m_objContactXML.StartOffset, m_objContactXML.EndOffset);
                if (string.IsNullOrEmpty(strContactContentBuilder))
                    return;
                contactXMLDOC = new XmlDocument();
                nItemCount = 0;
                objIDs = new Hashtable();
                // Path.GetDirectoryName can return backslash separators on Windows, so they are
                // turned back into the forward slashes that the prefix checks below expect.
                directoryPath = Path.GetDirectoryName(m_objContactXML.FileName);
                if (directoryPath.Contains("\\"))
                {
                    directoryPath = directoryPath.Replace("\\", "/");
                }
                // Each prefix check lowercases the whole path, replaces every occurrence of the
                // prefix with a space, then trims. For example, "Local/Contacts" becomes
                // "local/contacts", then " contacts", then "contacts". All four entry methods
                // repeat these steps, so the folder paths they build agree.
                if (directoryPath.ToLower().StartsWith("local/"))
                {
                    directoryPath = directoryPath.ToLower().Replace("local/", " ").Trim();
                }
                // This runs after the local check, so a path carrying both prefixes loses both:
                // "local/accounts/x" becomes "accounts/x" and then "x".
                if (directoryPath.ToLower().StartsWith("accounts/"))
                {
                    directoryPath = (directoryPath.ToLower().Replace("accounts/", " ")).Trim();
                }
                // FindFolder must run before any contact is built, because every ContactID below
                // takes this folder's m_strFolderID.
                objContactFolderId = FindFolder(directoryPath, ref objParent_Folder_Id, FolderType.Contact);
                strFolderPath = directoryPath;
                if (strFolderPath.Contains("/"))
                {
                    strFolderPath = strFolderPath.Replace("/", "\\");
                }
                // Builds the display path from the slash form of the folder. For mailbox "M" and
                // folder "contacts", it gives \\M\contacts\.
                strContactFolderPath = @"\\" + m_objMailbox.m_strMailboxName + @"\" + directoryPath + @"\";

                try
                {
                    // The whole entry is tried as one XML document first. Only a parse failure
                    // drops into the split fallback in the catch block.
                    contactXMLDOC.LoadXml(strContactContentBuilder);
                }
                catch (Exception exception)
                {
                    m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Exception in loading the contact XML :]", exception);
                    // Only text that fails to parse has every "]>" rewritten as "]/>" before it is
                    // split. The on-demand reload does the same, so both read the same pieces.
                    strContactContentBuilder = strContactContentBuilder.Replace("]>", "]/>");
                    // SplittingXMLContent fills arrContactXML through its ref argument. Each piece
                    // is then parsed on its own, so a bad piece is logged and skipped without
                    // losing the rest.
                    SplittingXMLContent(strContactContentBuilder, ref arrContactXML);
                    strContactContentBuilder = null;
                    for (int i = 0; i < arrContactXML.Count; i++)
                    {
                        try
                        {
                            newContactXML = new XmlDocument();
                            try
                            {
                                newContactXML.LoadXml(arrContactXML[i].ToString());
                            }
                            catch (Exception objNew) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[load xml]", objNew); continue; }
                            // GetElementsByTagName matches contact elements at any depth within
                            // the piece.
                            objNodeListContact = newContactXML.GetElementsByTagName("contact");
                            foreach (XmlNode objNode in objNodeListContact)
                            {
                                try
                                {
                                    // Stopping breaks only this piece's node loop. The outer loop
                                    // still loads each remaining piece and stops again at that
                                    // piece's first contact.
                                    if (m_bStopProcess)
                                    {
                                        break;
                                    }
                                    // nItemCount runs across all pieces rather than restarting per
                                    // piece. The first contact of the second piece therefore
                                    // continues the numbering from the first piece, and this
                                    // number is the value stored for the contact's ID.
                                    nItemCount++;
                                    strEntryID = m_objContactXML.FileName + "_" + nItemCount;
                                    // Each contact gets its own new GUID as the item part of its
                                    // ContactID. Only the local string is cleared afterwards.
                                    strUniqueID = System.Guid.NewGuid().ToString();
                                    objContactId = new ContactID(m_objMailbox.m_objMailboxID.m_strReaderID, m_objMailbox.m_objMailboxID.m_strMailboxID, objContactFolderId.m_strFolderID, strUniqueID);
                                    strUniqueID = null;
                                    objContact = new ContactItem();
                                    objContact.m_objIPMClassType = IPMClassType.Contact;
                                    objContact.Contact_ID = objContactId;
                                    // ProcessingSingleNode fills only the fields whose elements
                                    // are present. FoldePath is set after it, so the folder path
                                    // always comes from this method.
                                    ProcessingSingleNode(objNode, ref objContact);
                                    objContact.FoldePath = strContactFolderPath;
                                    strKey = objContactId.GetUniqueID();
                                    // Hashtable.Add throws on a repeated key. The catch below
                                    // would then log the error, and the handler would not be
                                    // called for that contact. For example, the third contact
                                    // found stores its key with value 3.
                                    objIDs.Add(strKey, nItemCount);
                                    strKey = null;
                                    strEntryID = null;
                                    // The handler receives the fully built item. With no handler
                                    // attached, the contact is only numbered and mapped.
                                    if (contactFoundHandler != null)
                                        contactFoundHandler(objContact);
                                }
                                catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Inside 2nd For loop]", ex); }

                            }

                        }
                        catch (Exception exc) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[inside 2nd for loop]", exc); }
                    }
                    // Returning here skips the registration below, so a file read through the
                    // fallback gets no ZipFileObjectEntry in m_objFolderWiseList.
                    return;
                }
                // On the normal path, nCount numbers the contacts 1, 2, 3 in document order.
                // CreateContactOnDemand reverses this by reading element index - 1 of the same
                // list. Unlike the fallback, this loop does not check m_bStopProcess.
                int nCount = 0;
                objNodeListContact = contactXMLDOC.GetElementsByTagName("contact");
                foreach (XmlNode objNode in objNodeListContact)
                {
                    try
                    {
                        nCount++;
                        strEntryID = m_objContactXML.FileName + "_" + nCount;
                        strUniqueID = System.Guid.NewGuid().ToString();
                        objContactId = new ContactID(m_objMailbox.m_objMailboxID.m_strReaderID, m_objMailbox.m_objMailboxID.m_strMailboxID, objContactFolderId.m_strFolderID, strUniqueID);
                        strUniqueID = null;
                        objContact = new ContactItem();
                        objContact.Contact_ID = objContactId;
                        objContact.m_objIPMClassType = IPMClassType.Contact;
                        ProcessingSingleNode(objNode, ref objContact);
                        objContact.FoldePath = strContactFolderPath;
                        strKey = null;
                        
                        strKey = objContactId.GetUniqueID();
                        // Uses the same key and numbering scheme as the fallback, with nCount as
                        // the position.
                        objIDs.Add(strKey, nCount);
                        strKey = null;
                        if (contactFoundHandler != null)
                             contactFoundHandler(objContact);
                    }
                    catch (Exception E) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[For loop normal mode]", E); }
                }
                try
                {
                    // The entry holds the offset record, the folder ID and the ID-to-position
                    // table, which is everything CreateContactOnDemand needs to reread one contact
                    // later.
                    objZipFileObjEntry = new ZipFileObjectEntry(m_objContactXML, null, objContactFolderId, objIDs);
                    strKey = m_objContactXML.FileName;
                    // m_objFolderWiseList groups entries by folder ID, with one ObjectList per
                    // folder. The contact file name is the key inside that folder's
                    // m_objListContact. A new ObjectList, tagged as a contact folder, is created
                    // the first time a folder ID is seen.
                    if (m_objFolderWiseList.ContainsKey(objContactFolderId.m_strFolderID))
                    {
                        m_objFolderWiseList[objContactFolderId.m_strFolderID].m_objListContact.Add(strKey, objZipFileObjEntry);
                    }
                    else
                    {
                        objObjectList = new ObjectList();
                        objObjectList.folderType = FolderType.Contact;
                        objObjectList.m_objListContact.Add(strKey, objZipFileObjEntry);
                        m_objFolderWiseList.Add(objContactFolderId.m_strFolderID, objObjectList);
                        objObjectList = null;
                    }
                    objZipFileObjEntry = null;
                    strKey = null;
                }
                catch (Exception x) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Adding contact]", x); }
            }
            catch (Exception ee) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Main method]", ee); }
            finally
            {
                // Only locals are cleared here. Shared fields such as m_objFolderWiseList keep
                // what was added to them.
                objIDs = null;
                objObjectList = null;
                contactXMLDOC = null;
                objContactId = null;
                objContact = null;
                objParent_Folder_Id = null;
                objContactFolderId = null;
                arrContactXML = null;
                strContactContentBuilder = null;
                directoryPath = null;
                objNodeListContact = null;
                strEntryID = null;
                strUniqueID = null;
                strFolderPath = null;
                strContactFolderPath = null;
                newContactXML = null;
                strKey = null;
                objZipFileObjEntry = null;
            }
           
        }
        /// <summary>
        /// Rebuilds a single contact from a stored entry and fills the caller's item through the
        /// ref argument. The position recorded for p_objContactId in m_objIdList selects which
        /// contact element is read. Errors are logged and can leave the item partly filled; they
        /// never reach the caller.
        /// </summary>
        private void CreateContactOnDemand(ZipFileObjectEntry p_objZipEntry, ContactID p_objContactId,ref ContactItem p_objContact)
        {
            string METHOD_NAME = "CreateContactOnDemand";
            FileStream zipFile = null;
            XmlDocument contactXMLDOC = null;
            string strContentBuilder = null;
            ArrayList arrContactXML = null;
            XmlDocument newContactXML = null;
            string strFolderPath;
            XmlNodeList objNodeListContact;
            try
            {
                if (m_bStopProcess)
                    return;
                // This method opens its own stream on the archive named by FileName and closes it
                // in the finally block. CreateContacts, by contrast, reads from the caller's
                // stream.
                zipFile = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                strContentBuilder = readData(zipFile, p_objZipEntry.m_objZipOffsetEntry.StartOffset, p_objZipEntry.m_objZipOffsetEntry.EndOffset);
                if (string.IsNullOrEmpty(strContentBuilder))
                    return;
                contactXMLDOC = new XmlDocument();

                int nItemCount = 0;
                // The folder path is rebuilt from the entry's own file name with the same steps
                // CreateContacts used, so it matches the FoldePath set in the first pass.
                string directoryPath = Path.GetDirectoryName(p_objZipEntry.m_objZipOffsetEntry.FileName);
                if (directoryPath.Contains("\\"))
                {
                    directoryPath = directoryPath.Replace("\\", "/");
                }
                if (directoryPath.ToLower().StartsWith("local/"))
                {
                    directoryPath = directoryPath.ToLower().Replace("local/", " ").Trim();
                }
                if (directoryPath.ToLower().StartsWith("accounts/"))
                {
                    directoryPath = (directoryPath.ToLower().Replace("accounts/", " ")).Trim();
                }
                strFolderPath = directoryPath;
                if (strFolderPath.Contains("/"))
                {
                    strFolderPath = strFolderPath.Replace("/", "\\");
                }
                string pstrFolderPath = @"\\" + m_objMailbox.m_strMailboxName + @"\" + directoryPath + @"\";
                // Class type and folder path are set before parsing, so the item carries them even
                // if no contact element is found later.
                p_objContact.m_objIPMClassType = IPMClassType.Contact;
                p_objContact.FoldePath = pstrFolderPath;

                try
                {
                    contactXMLDOC.LoadXml(strContentBuilder);
                }
                catch (Exception exception)
                {
                    m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "Exception in loading the contact XML::::::::::::", exception);
                    strContentBuilder = strContentBuilder.Replace("]>", "]/>");
                    SplittingXMLContent(strContentBuilder, ref arrContactXML);
                    for (int i = 0; i < arrContactXML.Count; i++)
                    {
                        try
                        {
                            // Here stopping ends the whole piece loop, not just the current piece.
                            if (m_bStopProcess)
                            {
                                break;
                            }
                            newContactXML = new XmlDocument();
                            try
                            {
                                newContactXML.LoadXml(arrContactXML[i].ToString());
                            }
                            catch (Exception objNew) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objNew); continue; }
                            objNodeListContact = newContactXML.GetElementsByTagName("contact");
                            try
                            {
                                nItemCount++;
                                string strUniqueID = p_objContactId.GetUniqueID();
                                // The cast unboxes the stored position. An ID missing from the
                                // table yields null, the unboxing throws, and the inner catch
                                // below discards the error silently. The item then gets no contact
                                // fields from this piece.
                                int index = (int)p_objZipEntry.m_objIdList[strUniqueID];
                                strUniqueID = null;
                                // Positions are 1-based, so a stored value of 3 reads element 2 of
                                // this piece. If the piece has fewer contacts, the XmlNodeList
                                // indexer returns null and ProcessingSingleNode returns at once.
                                // If several pieces have enough contacts, each later piece
                                // overwrites the fields an earlier one set.
                                XmlNode objNode = objNodeListContact[index - 1];
                                p_objContact.Contact_ID = p_objContactId;
                                ProcessingSingleNode(objNode, ref p_objContact);
                                objNode = null;
                            }
                            catch (Exception exc) { }
                        }
                        catch (Exception ee) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[For Exceptional Cases in Reading contact]", ee); }
                    }
                    // The fallback returns here. The single-document lookup below runs only when
                    // the whole text parsed.
                    return ;
                }
                int nCount = 0;
                objNodeListContact = contactXMLDOC.GetElementsByTagName("contact");

                try
                {
                    nCount++;
                    string strUniqueID = p_objContactId.GetUniqueID();
                    // This is the same lookup as in the fallback, but a missing ID or a failing
                    // cast is logged here instead of ignored.
                    int index = (int)p_objZipEntry.m_objIdList[strUniqueID];
                    strUniqueID = null;
                    // With the whole document parsed, index - 1 addresses the same element that
                    // CreateContacts numbered with nCount.
                    XmlNode objNode = objNodeListContact[index - 1];
                    p_objContact.Contact_ID = p_objContactId;
                    ProcessingSingleNode(objNode, ref p_objContact);
                    objNode = null;
                }
                catch (Exception exc) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, exc); }
            }
            catch (Exception ee) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Main Method]", ee); }
            finally
            {
                // The stream is closed even after an early return or an error, whenever it was
                // opened.
                if (zipFile != null)
                    zipFile.Close();
                zipFile = null;
                contactXMLDOC = null;
                strContentBuilder = null;
                arrContactXML = null;
                newContactXML = null;
                METHOD_NAME = null;
                strFolderPath = null;
                objNodeListContact = null;
            }
            
        }
        /// <summary>
        /// This is the universal function for reading the properties from outlook export contact files
        /// </summary>
        /// <param name="p_objContactNode"></param>
        /// <param name="p_objContactItem"></param>
        private void ProcessingSingleNode(XmlNode p_objContactNode, ref ContactItem p_objContactItem)
        {
            // Maps the children of one contact element onto a ContactItem, field by field. Each
            // simple field is copied only when its element exists, because
            // GetElementsByTagName(...)[0] returns null when nothing matches. An absent element
            // leaves any earlier value on the item unchanged. An exception ends the mapping at
            // that point, and all later fields stay unset.
            string METHOD_NAME = "ProcessingSingleNode";
            XmlElement objContactNode = null;
            XmlNode objContactCopyCategoryList = null;
            XmlNode objContactIM = null;
            string strCategories = "";
            string strIMAddress = "";
            Attachment objAttachment = null;

            try
            {
                if (m_bStopProcess) return;
                // A null node, which CreateContactOnDemand can pass when a piece lacks the
                // requested position, leaves the item untouched.
                if (p_objContactNode == null) return;
                #region Build-in properties
                // The cast expects an element. GetElementsByTagName then searches only the
                // descendants of this contact, not the whole document.
                objContactNode = (XmlElement)p_objContactNode;

                if (objContactNode.GetElementsByTagName("OPFContactCopyFirstName")[0] != null)
                {
                    p_objContactItem.FirstName = objContactNode.GetElementsByTagName("OPFContactCopyFirstName")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyLastName")[0] != null)
                {
                    p_objContactItem.LastName = objContactNode.GetElementsByTagName("OPFContactCopyLastName")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyMiddleName")[0] != null)
                {
                    p_objContactItem.MiddleName = objContactNode.GetElementsByTagName("OPFContactCopyMiddleName")[0].InnerText;
                }

                // A "//" path starts from the root of the node's tree. Cloning first detaches a
                // deep copy, so that root is this contact itself, and the search cannot match
                // addresses belonging to another contact in the same document.
                XmlNodeList objNodeList = p_objContactNode.Clone().SelectNodes("//OPFContactCopyDefaultEmailAddress//contactEmailAddress");

                if (objNodeList != null)
                {
                    if (objNodeList.Count > 0)
                    {
                        // Only the first match is used. If a matching element lacks the address
                        // attribute, the indexer returns null and .Value throws. The outer catch
                        // logs this, and every later field is left unset.
                        if (objNodeList[0].Attributes["OPFContactEmailAddressAddress"].Value != null)
                        {
                            p_objContactItem.Email1Address = objNodeList[0].Attributes["OPFContactEmailAddressAddress"].Value;
                        }
                    }
                }

                // The two list elements fill Email2Address and Email3Address the same way, each
                // taking only its first address.
                objNodeList = p_objContactNode.Clone().SelectNodes("//OPFContactCopyEmailAddressList1//contactEmailAddress");

                if (objNodeList != null)
                {
                    if (objNodeList.Count > 0)
                    {
                        if (objNodeList[0].Attributes["OPFContactEmailAddressAddress"].Value != null)
                        {
                            p_objContactItem.Email2Address = objNodeList[0].Attributes["OPFContactEmailAddressAddress"].Value;
                        }
                    }
                }

                objNodeList = p_objContactNode.Clone().SelectNodes("//OPFContactCopyEmailAddressList2//contactEmailAddress");

                if (objNodeList != null)
                {
                    if (objNodeList.Count > 0)
                    {
                        if (objNodeList[0].Attributes["OPFContactEmailAddressAddress"].Value != null)
                        {
                            p_objContactItem.Email3Address = objNodeList[0].Attributes["OPFContactEmailAddressAddress"].Value;
                        }
                    }
                }



                if (objContactNode.GetElementsByTagName("OPFContactCopyAnniversary")[0] != null)
                {
                    // The value returned by readHeaderDateValues is converted with
                    // Convert.ToDateTime. A value it cannot convert throws and ends the mapping at
                    // this field.
                    p_objContactItem.Anniversary = Convert.ToDateTime(readHeaderDateValues("OPFContactCopyAnniversary", objContactNode));
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyAssistantPhone")[0] != null)
                {
                    p_objContactItem.AssistantTelephoneNumber = objContactNode.GetElementsByTagName("OPFContactCopyAssistantPhone")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBirthday")[0] != null)
                {
                    p_objContactItem.Birthday = Convert.ToDateTime(readHeaderDateValues("OPFContactCopyBirthday", objContactNode));
                }

                // Element and field names do not always match. The business company goes to
                // Companies, the business title to JobTitle, interests to Hobby, plain notes to
                // Body and the home web page to WebPage.
                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessCompany")[0] != null)
                {
                    p_objContactItem.Companies = objContactNode.GetElementsByTagName("OPFContactCopyBusinessCompany")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessCountry")[0] != null)
                {
                    p_objContactItem.BusinessAddressCountry = objContactNode.GetElementsByTagName("OPFContactCopyBusinessCountry")[0].InnerText;
                }


                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessState")[0] != null)
                {
                    p_objContactItem.BusinessAddressState = objContactNode.GetElementsByTagName("OPFContactCopyBusinessState")[0].InnerText;
                }


                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessCity")[0] != null)
                {
                    p_objContactItem.BusinessAddressCity = objContactNode.GetElementsByTagName("OPFContactCopyBusinessCity")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessDepartment")[0] != null)
                {
                    p_objContactItem.Department = objContactNode.GetElementsByTagName("OPFContactCopyBusinessDepartment")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessFax")[0] != null)
                {
                    p_objContactItem.BusinessFaxNumber = objContactNode.GetElementsByTagName("OPFContactCopyBusinessFax")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessHomePage")[0] != null)
                {
                    p_objContactItem.BusinessHomePage = objContactNode.GetElementsByTagName("OPFContactCopyBusinessHomePage")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessPhone")[0] != null)
                {
                    p_objContactItem.BusinessTelephoneNumber = objContactNode.GetElementsByTagName("OPFContactCopyBusinessPhone")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessPhone2")[0] != null)
                {
                    p_objContactItem.Business2TelephoneNumber = objContactNode.GetElementsByTagName("OPFContactCopyBusinessPhone2")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessStreetAddress")[0] != null)
                {
                    p_objContactItem.BusinessAddressStreet = objContactNode.GetElementsByTagName("OPFContactCopyBusinessStreetAddress")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessTitle")[0] != null)
                {
                    p_objContactItem.JobTitle = objContactNode.GetElementsByTagName("OPFContactCopyBusinessTitle")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyBusinessZip")[0] != null)
                {
                    p_objContactItem.BusinessAddressPostalCode = objContactNode.GetElementsByTagName("OPFContactCopyBusinessZip")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyCellPhone")[0] != null)
                {
                    p_objContactItem.MobileTelephoneNumber = objContactNode.GetElementsByTagName("OPFContactCopyCellPhone")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomePhone")[0] != null)
                {
                    p_objContactItem.HomeTelephoneNumber = objContactNode.GetElementsByTagName("OPFContactCopyHomePhone")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomePhone2")[0] != null)
                {
                    p_objContactItem.Home2TelephoneNumber = objContactNode.GetElementsByTagName("OPFContactCopyHomePhone2")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomeCountry")[0] != null)
                {
                    p_objContactItem.HomeAddressCountry = objContactNode.GetElementsByTagName("OPFContactCopyHomeCountry")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomeCity")[0] != null)
                {
                    p_objContactItem.HomeAddressCity = objContactNode.GetElementsByTagName("OPFContactCopyHomeCity")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomeFax")[0] != null)
                {
                    p_objContactItem.HomeFaxNumber = objContactNode.GetElementsByTagName("OPFContactCopyHomeFax")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomeState")[0] != null)
                {
                    p_objContactItem.HomeAddressState = objContactNode.GetElementsByTagName("OPFContactCopyHomeState")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomeStreetAddress")[0] != null)
                {
                    p_objContactItem.HomeAddressStreet = objContactNode.GetElementsByTagName("OPFContactCopyHomeStreetAddress")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomeWebPage")[0] != null)
                {
                    p_objContactItem.WebPage = objContactNode.GetElementsByTagName("OPFContactCopyHomeWebPage")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyHomeZip")[0] != null)
                {
                    p_objContactItem.HomeAddressPostalCode = objContactNode.GetElementsByTagName("OPFContactCopyHomeZip")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyInterests")[0] != null)
                {
                    p_objContactItem.Hobby = objContactNode.GetElementsByTagName("OPFContactCopyInterests")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyNickName")[0] != null)
                {
                    p_objContactItem.NickName = objContactNode.GetElementsByTagName("OPFContactCopyNickName")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyPager")[0] != null)
                {
                    p_objContactItem.PagerNumber = objContactNode.GetElementsByTagName("OPFContactCopyPager")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyNotesPlain")[0] != null)
                {
                    p_objContactItem.Body = objContactNode.GetElementsByTagName("OPFContactCopyNotesPlain")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopySpousesName")[0] != null)
                {
                    p_objContactItem.Spouse = objContactNode.GetElementsByTagName("OPFContactCopySpousesName")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyCustomPhone1")[0] != null)
                {
                }

                if (objContactNode.GetElementsByTagName("OPFContactMainPhone")[0] != null)
                {
                    p_objContactItem.PrimaryTelephoneNumber = objContactNode.GetElementsByTagName("OPFContactMainPhone")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyChildren")[0] != null)
                {
                    p_objContactItem.Children = objContactNode.GetElementsByTagName("OPFContactCopyChildren")[0].InnerText;
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopySetNameSuffix")[0] != null)
                {
                    p_objContactItem.Suffix = objContactNode.GetElementsByTagName("OPFContactCopySetNameSuffix")[0].InnerText;
                }

                // A photo is attached only when the flag element's text is exactly "1" and the
                // picture element exists. The Attachments list is then replaced by a new list
                // holding just this photo.
                if (objContactNode.GetElementsByTagName("OPFContactCopyContactImage")[0] != null)
                {
                    if (objContactNode.GetElementsByTagName("OPFContactCopyContactImage")[0].InnerText == "1")
                    {
                        try
                        {
                            if (objContactNode.GetElementsByTagName("OPFContactAddPicture")[0] != null)
                            {
                                p_objContactItem.Attachments = new ArrayList();
                                objAttachment = new Attachment();
                                // The picture element holds the image as base64 text. A failure
                                // here is swallowed, so the contact still loads without a photo.
                                objAttachment.AsArray = Convert.FromBase64String(objContactNode.GetElementsByTagName("OPFContactAddPicture")[0].InnerText);
                                // FileSize is the decoded byte count, not the length of the base64
                                // text.
                                objAttachment.FileSize = objAttachment.AsArray.Length;
                                objAttachment.AttachmentContactPhoto = true;
                                p_objContactItem.Attachments.Add(objAttachment);
                                objAttachment = null;
                            }
                        }
                        catch (Exception objException)
                        {
                        }
                    }
                }

                if (objContactNode.GetElementsByTagName("OPFContactCopyTitle")[0] != null)
                {
                    p_objContactItem.Title = objContactNode.GetElementsByTagName("OPFContactCopyTitle")[0].InnerText;
                }
                #endregion
                #region cateogry property
                // To Check Categories

                objContactCopyCategoryList = objContactNode.Clone().SelectSingleNode("//OPFContactCopyCategoryList");
                // A foreach over an XmlNode walks its direct children. Each child with a category
                // name attribute adds "name,", and the trailing comma is trimmed below, so
                // categories Work and Family become "Work,Family".
                if (objContactCopyCategoryList != null)
                {
                    foreach (XmlNode objNode in objContactCopyCategoryList)
                    {
                        if (objNode.Attributes["OPFCategoryCopyName"] != null)
                            strCategories = strCategories + objNode.Attributes["OPFCategoryCopyName"].Value + ",";
                    }
                }

                // With no named categories the string stays empty, and Categories keeps whatever
                // value it already had.
                if (!string.IsNullOrEmpty(strCategories))
                {
                    p_objContactItem.Categories = strCategories.TrimEnd(',');
                }
                #endregion
                #region Instant Messaging Address
                // IMAddress is built the same way: a search on a detached clone, then the address
                // attribute of each child joined with commas, so two children a and b give "a,b".
                objContactIM = objContactNode.Clone().SelectSingleNode("//OPFContactCopyIMAddressList");
                // To Check Instant Messaging Address List

                if (objContactIM != null)
                {
                    foreach (XmlNode objNode in objContactIM)
                    {
                        if (objNode.Attributes["OPFContactEmailAddressAddress"] != null)
                            strIMAddress = strIMAddress + objNode.Attributes["OPFContactEmailAddressAddress"].Value + ",";
                    }
                }

                if (!string.IsNullOrEmpty(strIMAddress))
                {
                    p_objContactItem.IMAddress = strIMAddress.TrimEnd(',');
                }
                #endregion
            }
            catch (Exception exc)
            {
                // The error is logged and swallowed, so a contact with a bad field still reaches
                // its caller with the fields read before that field.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, exc);
            }
            finally
            {
                objContactNode = null;
                objContactCopyCategoryList = null;
                objContactIM = null;
                strCategories = null;
                strIMAddress = null;
                METHOD_NAME = null;
                objAttachment = null;
            }
        }

        /// <summary>
        /// Handles calendars the way CreateContacts handles contacts. It reads the entry described
        /// by m_objCalendarXML from the caller's stream, which it does not close, resolves the
        /// appointment folder and hands the text to readCalendarProperties. That call fills objIDs
        /// through its ref argument, and the result is registered under the folder's calendar list.
        /// There is no split fallback here. An exception reaching this method is logged by message
        /// only, and nothing is registered.
        /// </summary>
        void CreateCalendars(FileStream zipFile)
        {
            string METHOD_NAME = "CreateCalendars";
            FolderID objAppointmentFolderId = null;
            Hashtable objIDs = null;
            ZipFileObjectEntry objZipFileObjEntry = null;
            string strContentBuilder = null;
            string directoryPath = null;
            FolderID objParent_Folder_Id = null;
            try
            {
                if (m_bStopProcess)
                    return;
                strContentBuilder = readData(zipFile, m_objCalendarXML.StartOffset, m_objCalendarXML.EndOffset);
                if (string.IsNullOrEmpty(strContentBuilder))
                    return;
                // Every "]>" is rewritten as "]/>" before the text reaches the calendar parser.
                strContentBuilder = strContentBuilder.Replace("]>", "]/>");
                // Uses the same path normalisation as the contact methods, so the first pass and
                // CreateCalendarOnDemand derive the same folder path from one file name.
                directoryPath = Path.GetDirectoryName(m_objCalendarXML.FileName);
                if (directoryPath.Contains("\\"))
                {
                    directoryPath = directoryPath.Replace("\\", "/");
                }
                if (directoryPath.ToLower().StartsWith("local/"))
                {
                    directoryPath = directoryPath.ToLower().Replace("local/", " ").Trim();
                }
                if (directoryPath.ToLower().StartsWith("accounts/"))
                {
                    directoryPath = (directoryPath.ToLower().Replace("accounts/", " ")).Trim();
                }
                objAppointmentFolderId = FindFolder(directoryPath, ref objParent_Folder_Id, FolderType.Appointment);

                objIDs = new Hashtable();
                // objIDs is created first, and whatever the call leaves in it is stored in the
                // entry. The normalised directoryPath is passed along with the folder ID.
                readCalendarProperties(strContentBuilder, objAppointmentFolderId, ref objIDs, directoryPath);
                objZipFileObjEntry = new ZipFileObjectEntry(m_objCalendarXML, null, objAppointmentFolderId, objIDs);
                string strKey = m_objCalendarXML.FileName;
                // Registration mirrors CreateContacts but uses m_objListCalendar, keyed by the
                // calendar file name, and tags a new ObjectList as an appointment folder.
                if (m_objFolderWiseList.ContainsKey(objAppointmentFolderId.m_strFolderID))
                {
                    m_objFolderWiseList[objAppointmentFolderId.m_strFolderID].m_objListCalendar.Add(strKey, objZipFileObjEntry);
                }
                else
                {
                    ObjectList objObjectList = new ObjectList();
                    objObjectList.folderType = FolderType.Appointment;
                    objObjectList.m_objListCalendar.Add(strKey, objZipFileObjEntry);
                    m_objFolderWiseList.Add(objAppointmentFolderId.m_strFolderID, objObjectList);
                    objObjectList = null;
                }
                strKey = null;
            }
            catch (Exception ee) { m_objLogFile.LogError(CLASS_NAME, METHOD_NAME,"Zipreader class -> CreateCalendars() : " + ee.Message); }
            finally
            { 
                objAppointmentFolderId = null;
                objIDs = null;
                objZipFileObjEntry = null;
                METHOD_NAME = null;
                strContentBuilder = null;
                directoryPath = null;
                objParent_Folder_Id = null;
            }
           
        }
        /// <summary>
        /// Rebuilds one appointment from a stored entry. It opens the archive by FileName, rereads
        /// the entry's range, and applies the same "]&gt;" rewrite and path normalisation as
        /// CreateCalendars, so the text matches what the first pass saw. The parsing itself is left
        /// to ReadCalendarPropertiesOnDemand, with the caller's mode and the stored entry.
        /// </summary>
        private void CreateCalendarOnDemand(ZipFileObjectEntry p_objZipEntry, AppointmentID p_objAppointmentId, ref AppointmentItem p_objAppointment, Mode p_objmode)
        {
            string METHOD_NAME = "CreateCalendarOnDemand";
            FileStream zipFile = null;
            string strContentBuilder = null;
            try
            {
                if (m_bStopProcess)
                    return;
                zipFile = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                
                strContentBuilder = readData(zipFile, p_objZipEntry.m_objZipOffsetEntry.StartOffset, p_objZipEntry.m_objZipOffsetEntry.EndOffset);
                if (string.IsNullOrEmpty(strContentBuilder))
                    return;
                strContentBuilder = strContentBuilder.Replace("]>", "]/>");
                string directoryPath = Path.GetDirectoryName(p_objZipEntry.m_objZipOffsetEntry.FileName);
                if (directoryPath.Contains("\\"))
                {
                    directoryPath = directoryPath.Replace("\\", "/");
                }
                if (directoryPath.ToLower().StartsWith("local/"))
                {
                    directoryPath = directoryPath.ToLower().Replace("local/", " ").Trim();
                }
                if (directoryPath.ToLower().StartsWith("accounts/"))
                {
                    directoryPath = (directoryPath.ToLower().Replace("accounts/", " ")).Trim();
                }
                // The ID is set before delegating, so the item carries it even if reading its
                // properties fails.
                p_objAppointment.Appointment_ID = p_objAppointmentId;
                ReadCalendarPropertiesOnDemand(strContentBuilder, p_objAppointmentId, ref p_objAppointment, p_objmode, directoryPath, p_objZipEntry);
            }
            catch (Exception exc) { m_objLogFile.LogError(CLASS_NAME,METHOD_NAME,"Zipreader class -> CreateCalendars() : " + exc.Message); }
            finally
            {
                // The stream opened by this method is closed here on every exit path once it
                // exists.
                if (zipFile != null)
                    zipFile.Close();
                zipFile = null;
                METHOD_NAME = null;
                strContentBuilder = null;
            } 
        }
    }
}
