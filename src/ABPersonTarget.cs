/*
 * Provides person create, read, update, delete and query operations on a COM-registered message
 * target, each returning a response string. Single-person methods read the first //Person node and
 * get a person object from the inherited factoryManager. They then load it by ID or start a new
 * one. Mapping goes in through TranslateToAB with personfromhierarchy.xsl and back out through
 * TranslateToXML with persontohierarchy.xsl. GetPersons reads a //Filter node and passes control
 * to one of two private list builders: one filters contacts by company and one walks all persons.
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
    /// The fixed Guid and ProgId keep this class's COM registration stable. No class interface is
    /// generated, so COM callers use late binding or the implemented interfaces.
    /// </summary>
    [Guid("AFE11C63-3CAB-4562-924C-BC503BBE0F43")]
    [ProgId("abMiddleLayerTargets.ABPersonTarget")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ABPersonTarget : abMessageTargetBase.ABTarget
    {
        /// <summary>
        /// Codes 1101 to 1103 are this class's own error codes. COMPANYFILTER and ALLPERSONS are
        /// the only Filter Name values GetPersons accepts, compared case-sensitively with ==.
        /// </summary>
        private const int PERSON_ID_NOT_VALID_FOR_INSERT_COMMAND = 1101;
        private const int PERSON_INVALID_OR_MISSING_FILTER_INFO = 1102;
        private const int PERSON_MISSING_REQUIRED_FIELD = 1103;
        private const string COMPANYFILTER = "CompanyFilter";
        private const string ALLPERSONS = "AllPersons";

        // Empty constructor for COM.
        public ABPersonTarget()
        {
        }

        /// <summary>
        /// Deletes the person whose ID is on the first //Person node; unlike DeleteCompany, the
        /// object is created only after a Person node is found.
        /// </summary>
        public string DeletePerson(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {

                IMessageTypeDescriptorIterator iterator = reader.Select("//Person");
                if (iterator.MoveNext())
                {
                    // The object is requested through IPerson2 but cast to the Person class,
                    // whereas InsertPerson and UpdatePerson hold it as IPerson2.
                    Interop.ABBusinessLayer.Person person = (Interop.ABBusinessLayer.Person)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.PersonClass).GUID, typeof(Interop.ABBusinessLayer.IPerson2).GUID);

                    // Any exception from Load becomes error 56 and returns at once, so CanDelete
                    // and Delete never run for an ID that cannot be loaded.
                    try
                    {
                        //Load person with guid passed in.
                    	person.Load(iterator.GetAttribute("ID"));
                    }
                    catch
                    {
                    	retVal = _CreateErrorResponse(_FormatErrorString(56, "Person ID is invalid or unspecified."));
                        return retVal;
                    }

                    string reason;
                    if (person.CanDelete(out reason))
                    {
                        person.Delete();
                        retVal = _CreateSuccessResponse("<DeleteResults/>");
                    }
                    else
                    {
                        // The reason is used as is, with no numeric code: "Open activities"
                        // becomes "Open activities prevented the deletion".
                        string error = reason + " prevented the deletion";
                        retVal = _CreateErrorResponse(error);
                    }
                }
                else
                {
                    retVal = _CreateErrorResponse(_FormatErrorString(57, "No Person data specified"));
                }
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// Creates a person from the first //Person node. A non-empty ID is rejected with code 1101
        /// and an empty Name with code 1103, both before anything is created.
        /// </summary>
        public string InsertPerson(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {
                IMessageTypeDescriptorIterator iterator = reader.Select("//Person");
                if (iterator.MoveNext())
                {
                    //Create instances of various helper objects.
                    if (iterator.GetAttribute("ID").Length > 0)
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(PERSON_ID_NOT_VALID_FOR_INSERT_COMMAND, "ID attribute cannot be specified for insert person command."));
                    }
                    else if (iterator.GetAttribute("Name").Length <= 0)
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(PERSON_MISSING_REQUIRED_FIELD, "Name attribute is required for InsertPerson Command."));
                    }
                    else
                    {
                        TranslateToAB Translator = new TranslateToAB();
                        // The steps run in the order New, map properties, Save, translate back, so
                        // the returned XML describes the person as saved.
                        Interop.ABBusinessLayer.IPerson2 person = (Interop.ABBusinessLayer.IPerson2)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.PersonClass).GUID, typeof(Interop.ABBusinessLayer.IPerson2).GUID);

                        //Create new blank row.
                        person.New();

                        //Transform the XML source object to AB Business Layer instance.
                        Translator.SetPersonProperties(iterator.OuterXml, person, _GetStyleSheet("personfromhierarchy.xsl"));

                        //Save the person.
                        person.Save();

                        TranslateToXML XMLTranslator = new TranslateToXML();

                        //Transform the AB Business Layer person object to XML.
                        retVal = _CreateSuccessResponse(XMLTranslator.PersonToXML(person, _GetStyleSheet("persontohierarchy.xsl")));
                    }
                }
                else
                {
                    retVal = _CreateErrorResponse(_FormatErrorString(57, "No Person data specified"));
                }

            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// Updates an existing person by loading it by ID, mapping the message over it, saving, and
        /// returning the saved state; no Name check is made, unlike InsertPerson.
        /// </summary>
        public string UpdatePerson(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {
                IMessageTypeDescriptorIterator iterator = reader.Select("//Person");
                if (iterator.MoveNext())
                {
                	//Create instances of various helper objects.
                	TranslateToAB Translator = new TranslateToAB();
                	Interop.ABBusinessLayer.IPerson2 person = (Interop.ABBusinessLayer.IPerson2)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.PersonClass).GUID, typeof(Interop.ABBusinessLayer.IPerson2).GUID);
             
                    // A failed Load returns error 56 before mapping, so nothing is saved.
                    try
                    {
                        //Load person with guid passed in.
                    	person.Load(iterator.GetAttribute("ID"));
                    }
                    catch
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(56, "Person ID is invalid or unspecified."));
                        return retVal;
                    }

                    //Transform the XML source object to AB Business Layer instance.
                    Translator.SetPersonProperties(iterator.OuterXml, person, _GetStyleSheet("personfromhierarchy.xsl"));

                    //Save the person.
                    person.Save();

                    TranslateToXML XMLTranslator = new TranslateToXML();
                    //Transform the AB Business Layer person object to XML.
                    retVal = _CreateSuccessResponse(XMLTranslator.PersonToXML(person, _GetStyleSheet("persontohierarchy.xsl")));
                }
                else
                {
                    retVal = _CreateErrorResponse(_FormatErrorString(57, "Person node not found."));
                }
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// The validation sits outside the try, so an exception while reading the Filter node
        /// reaches the caller instead of becoming an error response.
        /// </summary>
        public string GetPersons(IMessageTypeDescriptorReader reader)
        {
            IMessageTypeDescriptorIterator iterator = reader.Select("//Filter");
            // Rejects a missing Filter node, an empty Name, and any Name other than the two
            // constants; Name="companyfilter" fails because the comparison is case-sensitive.
            // Short-circuiting calls GetAttribute only after MoveNext has succeeded.
            if (!iterator.MoveNext() || iterator.GetAttribute("Name").Length <= 0 || (iterator.GetAttribute("Name") != COMPANYFILTER && iterator.GetAttribute("Name") != ALLPERSONS))
            {
                return _CreateErrorResponse(_FormatErrorString(PERSON_INVALID_OR_MISSING_FILTER_INFO, "Filter information not specified or invalid."));
            }

            string retVal = "";

            try
            {
                // After the check above, Name matches one of the two constants, so one branch runs
                // and sets retVal.
                if (iterator.GetAttribute("Name") == COMPANYFILTER)
                {
                    // For the company filter, Data carries the value matched against CompanyID; an
                    // empty Data gives the same 1102 error as a bad filter name.
                    if (iterator.GetAttribute("Data") == "")
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(PERSON_INVALID_OR_MISSING_FILTER_INFO, "Filter information not specified or invalid."));
                    }
                    else
                    {
                        retVal = _GetContactsForCompany(iterator.GetAttribute("Data"));
                    }    
                }
                else if (iterator.GetAttribute("Name") == ALLPERSONS)
                {
                    retVal = _GetAllPersons();
                }
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// Returns one person's XML by the ID on the first //Person node, with the same 56 and 57
        /// errors as UpdatePerson.
        /// </summary>
        public string GetPerson(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";

            try
            {
                IMessageTypeDescriptorIterator iterator = reader.Select("//Person");
                if (iterator.MoveNext())
                {
                    //Create instances of various helper objects.
                    Interop.ABBusinessLayer.Person person = (Interop.ABBusinessLayer.Person)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.PersonClass).GUID, typeof(Interop.ABBusinessLayer.IPerson2).GUID);

                    try
                    {
                        //Load person with GUID passed in
                        person.Load(iterator.GetAttribute("ID"));
                    }
                    catch
                    {
                        retVal = _CreateErrorResponse(_FormatErrorString(56, "Person ID is invalid or unspecified."));
                        return retVal;
                    }

                    TranslateToXML XMLTranslator = new TranslateToXML();

                    //Transform the person to xml and add it to the response.
                    retVal = _CreateSuccessResponse(XMLTranslator.PersonToXML(person, _GetStyleSheet("persontohierarchy.xsl")));
                }
                else
                {
                    retVal = _CreateErrorResponse(_FormatErrorString(57, "Person node not found."));
                }
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }

        /// <summary>
        /// Builds a response of every person whose CompanyID equals the given value, using a
        /// filtered contact container instead of _GetIterator. An exception here becomes an error
        /// response, which GetPersons returns unchanged.
        /// </summary>
        private string _GetContactsForCompany(string company)
        {
            string retVal = "";

            try
            {
                FilterItemCollection fc = new FilterItemCollection();

                // The first item uses joinNone because nothing precedes it; the second is joined
                // with AND, giving Type = person AND CompanyID = company.
                _AddFilterToCollection(fc, FilterItemJoinType.joinNone, "Type", FilterOperation.opEQ, ContactTypeEnum.contactTypePerson);
                _AddFilterToCollection(fc, FilterItemJoinType.joinAND, "CompanyID", FilterOperation.opEQ, company);

                // Create a container and get back a Begin End Iterator
                ContactContainer cc = (ContactContainer)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.ContactContainerClass).GUID, typeof(Interop.tsMiddleLayerBusiness.IPersistentObjectSet).GUID);

                // The filter is set through the container's ISupportFiltering interface and is
                // assigned before Begin is called.
                ISupportFiltering ICF = (ISupportFiltering)cc;
                ICF.Filter = fc;

                BeginEndResult ber;
                IPersistentObjectIterator it = cc.Begin(out ber);

                string sResponse = "<Persons>";

                // Only finERCFoundResult starts the loop; any other Begin result leaves
                // <Persons></Persons>, which is still returned as a success.
                if (ber == BeginEndResult.finERCFoundResult)
                {
                    // While not EOF
                    bool fDone = false;

                    // One translator is reused for all rows here, whereas _GetAllPersons creates
                    // one per person.
                    TranslateToXML translator = new TranslateToXML();

                    while (fDone == false)
                    {
                        // Cast the current object to a person object
                        IPerson2 person = (IPerson2)it.Object;
                        
                        sResponse += translator.PersonToXML(person, _GetStyleSheet("persontohierarchy.xsl"));
                        // Each pass appends one person's XML, so three matches give <Persons>,
                        // three person fragments, then </Persons>; the loop ends when Next returns
                        // false.
                        fDone = !it.Next();
                    }
                }

                sResponse += "</Persons>";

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
        /// Lists every person that _GetIterator returns for the person contact type, following the
        /// same pattern as GetCompanies.
        /// </summary>
        private string _GetAllPersons()
        {
            string retVal = "";

            try
            {
                string sResponse = "<Persons>";

                //Create a container and get back a Begin End Iterator
                IPersistentObjectIterator it = _GetIterator(ContactTypeEnum.contactTypePerson); 

                // While not EOF
                bool fDone = it.Object == null;
                // The loop runs only if the first Object is non-null, so an empty set returns
                // <Persons></Persons> as a success.
                while (fDone == false)
                {
                    //Cast the object at the current location in the iterator to a person object.
                    IPerson2 person = (IPerson2)it.Object;

                    TranslateToXML translator = new TranslateToXML();
                    sResponse += translator.PersonToXML(person, _GetStyleSheet("persontohierarchy.xsl"));

                    // Move to next person
                    fDone = !it.Next();
                }

                sResponse += "</Persons>";

                //Add source properties to the response and send it back.
                retVal = _CreateSuccessResponse(sResponse);
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }
    }
}
