/*
 * Exposes company create, read, update, delete and list operations as public methods on a
 * COM-registered message target. Each takes a message reader and returns a response string. Every
 * method except GetCompanies selects the first //Company node and gets a company object from the
 * inherited factoryManager. It then loads or creates the company and maps message XML onto it with
 * TranslateToAB and a stylesheet. Changes are saved, and the company is mapped back to XML with
 * TranslateToXML. Every outcome, including any caught exception, is returned through
 * _CreateSuccessResponse or _CreateErrorResponse rather than thrown.
 */
using System;
using System.Xml.Xsl;
using System.Runtime.InteropServices;
using Sage.Messaging;
using Interop.tsObjectFactory;
using Interop.tsMiddleLayerBusiness;
using Interop.tsMiddleLayer;
using Interop.ABBusinessLayer;
using ABToXMLTranslator;


namespace abMiddleLayerTargets
{
    /// <summary>
    /// The fixed Guid and ProgId give COM clients a stable class identity. ClassInterfaceType.None
    /// means no class interface is generated, so COM callers reach the public methods through late
    /// binding or the interfaces the class implements.
    /// </summary>
    [Guid("E2E19CB7-D62E-4616-9633-D760812F3A69")]
    [ProgId("abMiddleLayerTargets.ABCompanyTarget")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ABCompanyTarget : abMessageTargetBase.ABTarget
    {
        /// <summary>
        /// InsertCompany uses these codes when validation fails; the other codes in this class, 56
        /// and 57, are written inline.
        /// </summary>
        private const int COMPANY_ID_NOT_VALID_FOR_INSERT_COMMAND = 1201;
        private const int COMPANY_MISSING_REQUIRED_FIELD = 1202;


        // Empty constructor for COM.
        public ABCompanyTarget()
        {
        }

        /// <summary>
        /// Deletes the company whose ID is on the first //Company node and answers with an empty
        /// DeleteResults element; any further Company nodes are ignored.
        /// </summary>
        public string DeleteCompany(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {
                Interop.ABBusinessLayer.Company company = (Interop.ABBusinessLayer.Company)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.CompanyClass).GUID, typeof(Interop.ABBusinessLayer.ICompany).GUID);

                IMessageTypeDescriptorIterator iterator = reader.Select("//Company");
                if (iterator.MoveNext())
                {
                    // Any exception from Load, whatever its cause, becomes error 56, and the
                    // method returns before CanDelete is asked.
                    try
                    {
                        //Load company with guid passed in.
                        company.Load(iterator.GetAttribute("ID"));
                    }
                    catch
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(56, "Company ID is invalid or unspecified."));
                        return retVal;
                    }

                    string reason;
                    // CanDelete is consulted first, so a refusal is reported with its reason
                    // instead of Delete being attempted.
                    if (company.CanDelete(out reason))
                    {
                        company.Delete();
                        retVal = _CreateSuccessResponse("<DeleteResults/>");
                    }
                    else
                    {
                        // The reason is used as the message directly, without _FormatErrorString,
                        // so this error has no numeric code; a reason of "Linked contacts" gives
                        // "Linked contacts prevented the deletion".
                        string error = reason + " prevented the deletion";
                        retVal = _CreateErrorResponse(error);
                    }
                }
                else
                {
                    retVal = _CreateErrorResponse(_FormatErrorString(57, "Company node not found."));
                }

            }
            catch (Exception e)
            {
                // Exceptions from object creation, node selection, CanDelete or Delete land here
                // and are formatted from the exception itself.
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// Creates a company from the first //Company node, which must have no ID and a non-empty
        /// Name; both checks run before any business object is created.
        /// </summary>
        public string InsertCompany(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {
                IMessageTypeDescriptorIterator iterator = reader.Select("//Company");
                if (iterator.MoveNext())
                {
                    //Create instances of various helper objects.
                    if (iterator.GetAttribute("ID").Length > 0)
                    {
                        // Any ID longer than zero, such as ID="x", is rejected with code 1201;
                        // only an empty ID passes.
                        retVal = _CreateErrorResponse(_FormatErrorString(COMPANY_ID_NOT_VALID_FOR_INSERT_COMMAND, "ID attribute cannot be specified for insert company command."));
                    }
                    else if (iterator.GetAttribute("Name").Length <= 0)
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(COMPANY_MISSING_REQUIRED_FIELD, "Name attribute is required for InsertCompany Command."));
                    }
                    else
                    {
                        TranslateToAB Translator = new TranslateToAB();
                        // The steps run in the order New, map properties, Save, translate back, so
                        // the fields are filled on a fresh row before it is persisted.
                        Interop.ABBusinessLayer.Company company = (Interop.ABBusinessLayer.Company)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.CompanyClass).GUID, typeof(Interop.ABBusinessLayer.ICompany).GUID);

                        //Create new blank row.
                        company.New();

                        //Transform the XML source object to AB Business Layer instance.
                        Translator.SetCompanyProperties(iterator.OuterXml, company, _GetStyleSheet("companyfromhierarchy.xsl"));

                        //Save the company.
                        company.Save();

                        // The response is built from the object after Save, so it shows the stored
                        // state rather than echoing the request.
                        TranslateToXML XMLTranslator = new TranslateToXML();

                        //Transform the AB Business Layer company object to XML.
                        retVal = _CreateSuccessResponse(XMLTranslator.CompanyToXML(company, _GetStyleSheet("companytohierarchy.xsl")));
                    }
                }
                else
                {
                    retVal = _CreateErrorResponse(_FormatErrorString(57, "Company node not found."));
                }

            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// Lists every company that _GetIterator returns for the company contact type, wrapped in a
        /// single Companies element.
        /// </summary>
        public string GetCompanies(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {
                //string to contain response xml
                string sResponse = "<Companies>";

                //Create a container and get back a Begin End Iterator
                IPersistentObjectIterator it = _GetIterator(ContactTypeEnum.contactTypeCompany); 

                // While not EOF
                bool fDone = it.Object == null;
                // The loop runs only when the first Object is non-null, so an empty set yields
                // <Companies></Companies> as a success. With two companies the result is
                // <Companies>, the first company's XML, the second's, then </Companies>. The loop
                // ends when Next returns false.
                while (!fDone)
                {
                    //Cast the object at the current location in the iterator to a company object.
                    Interop.ABBusinessLayer.Company company = (Interop.ABBusinessLayer.Company)it.Object;

                    TranslateToXML translator = new TranslateToXML();
                    //Transform the company to xml and add it to the response.
                    sResponse += translator.CompanyToXML(company, _GetStyleSheet("companytohierarchy.xsl"));

                    // Move to next company
                    fDone = !it.Next();
                }

                sResponse += "</Companies>";

                //Add source properties to the response and send it back.
                retVal = _CreateSuccessResponse(sResponse);
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// Updates an existing company: there is no ID or Name check as in InsertCompany, so the ID
        /// must load, and the message's fields are mapped over the loaded values before saving.
        /// </summary>
        public string UpdateCompany(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {
                IMessageTypeDescriptorIterator iterator = reader.Select("//Company");
                if (iterator.MoveNext())
                {
                	//Create instances of various helper objects.
                	TranslateToAB Translator = new TranslateToAB();
                	Interop.ABBusinessLayer.Company company = (Interop.ABBusinessLayer.Company)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.CompanyClass).GUID, typeof(Interop.ABBusinessLayer.ICompany).GUID);
             
                    // A failed Load returns error 56 before any property is mapped, so nothing is
                    // saved for that ID.
                    try
                    {
                        //Load company with guid passed in.
                        company.Load(iterator.GetAttribute("ID"));
                    }
                    catch
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(56, "Company ID is invalid or unspecified."));
                        return retVal;
                    }

                    //Transform the XML source object to AB Business Layer instance.
                    Translator.SetCompanyProperties(iterator.OuterXml, company, _GetStyleSheet("companyfromhierarchy.xsl"));

                    //Save the company.
                    company.Save();

                    TranslateToXML XMLTranslator = new TranslateToXML();
                    //Transform the AB Business Layer company object to XML.
                    retVal = _CreateSuccessResponse(XMLTranslator.CompanyToXML(company, _GetStyleSheet("companytohierarchy.xsl")));
                }
                else
                {
                    retVal = _CreateErrorResponse(_FormatErrorString(57, "Company node not found."));
                }
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// Returns one company's XML by the ID on the first //Company node without changing it,
        /// using the same 56 and 57 errors as the other single-company methods.
        /// </summary>
        public string GetCompany(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {
                IMessageTypeDescriptorIterator iterator = reader.Select("//Company");
                if (iterator.MoveNext())
                {
                	// Create instances of various helper objects.
                	Interop.ABBusinessLayer.Company company = (Interop.ABBusinessLayer.Company)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.CompanyClass).GUID, typeof(Interop.ABBusinessLayer.ICompany).GUID);

                    try
                    {
                        //Load company with GUID passed in
                        company.Load(iterator.GetAttribute("ID"));
                    }
                    catch
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(56, "Company ID is invalid or unspecified."));
                        return retVal;
                    }

                    TranslateToXML XMLTranslator = new TranslateToXML();

                    //Transform the company to xml and add it to the response.
                    retVal = _CreateSuccessResponse(XMLTranslator.CompanyToXML(company, _GetStyleSheet("companytohierarchy.xsl")));

                }
                else
                {
                    retVal = _CreateErrorResponse(_FormatErrorString(57, "Company node not found."));
                }
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

    }
}
