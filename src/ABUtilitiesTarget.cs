/*
 * Copies the database, through the business layer's IABDatabaseUtilities, to the Path attribute of
 * the first //Location node. It returns an empty success body or an error response string.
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
    [Guid("68FFF5A2-6083-41d0-9538-25191248085F")]
    [ProgId("abMiddleLayerTargets.ABUtilitiesTarget")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ABUtilitiesTarget : abMessageTargetBase.ABTarget
    {
        private const int UTILITIES_ERROR_PATH_NOT_SPECIFIED = 501;
        private const string LOCATION = "//Location";
        private const string PATH = "Path";

        // Empty constructor for COM.
        public ABUtilitiesTarget()
        {
        }

        public string CopyDatabase(IMessageTypeDescriptorReader reader)
        {
            string retVal = "";
            string location = "";

            IMessageTypeDescriptorIterator iterator = reader.Select(LOCATION);
            if (iterator.MoveNext())
            {
                location = iterator.GetAttribute(PATH);
            }
            // A missing Location node and an empty Path both leave location empty and give error
            // 501; this check runs outside the try, so an exception while reading the node reaches
            // the caller.
            if (location == "")
            {
                return _CreateErrorResponse(_FormatErrorString(UTILITIES_ERROR_PATH_NOT_SPECIFIED, "The path was not specified."));
            }

            try
            {
                IABDatabaseUtilities utilities = (IABDatabaseUtilities)factoryManager.CreateObjectEx(typeof(Interop.ABBusinessLayer.ABDatabaseUtilitiesClass).GUID, typeof(Interop.ABBusinessLayer.IABDatabaseUtilities).GUID);

                utilities.CopyDatabase(location);
                // Success carries only an <empty/> body; any exception from creating the utilities
                // object or from the copy becomes an error response instead.
                retVal = _CreateSuccessResponse("<empty/>");
            }
            catch (Exception e)
            {
                retVal = _CreateErrorResponse(_FormatErrorString(e));
            }

            return retVal;
        }
    }
}
