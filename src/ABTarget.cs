using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml.Xsl;
using Interop.tsObjectFactory;
using Interop.tsMiddleLayerBusiness;
using Interop.tsMiddleLayer;
using Interop.ABBusinessLayer;

namespace abMessageTargetBase
{
    //Base class of the message targets: the object factory, responses, error strings, stylesheets and contact iterators.
    public class ABTarget
    {
        private static readonly ConcurrentDictionary<string, XslCompiledTransform> styleSheets = new ConcurrentDictionary<string, XslCompiledTransform>();

        protected ObjectFactory factoryManager = new ObjectFactory();

        //Response holding the body, naming the target's ProgId as its source.
        protected string _CreateSuccessResponse(string body)
        {
            return "<Response Source=\"" + _GetSource() + "\" Status=\"Success\">" + body + "</Response>";
        }

        //Response holding the error text, naming the target's ProgId as its source.
        protected string _CreateErrorResponse(string error)
        {
            return "<Response Source=\"" + _GetSource() + "\" Status=\"Error\">" + SecurityElement.Escape(error) + "</Response>";
        }

        protected string _FormatErrorString(int number, string text)
        {
            return "Error " + number + ": " + text;
        }

        protected string _FormatErrorString(Exception e)
        {
            return e.Message;
        }

        //The transform of a stylesheet shipped beside this assembly, loaded once.
        protected XslCompiledTransform _GetStyleSheet(string name)
        {
            return styleSheets.GetOrAdd(name, key =>
            {
                XslCompiledTransform retVal = new XslCompiledTransform();
                retVal.Load(Path.Combine(Path.GetDirectoryName(typeof(ABTarget).Assembly.Location), key));
                return retVal;
            });
        }

        //Creates a container of the contacts of one type and gets back a Begin End Iterator.
        protected IPersistentObjectIterator _GetIterator(ContactTypeEnum type)
        {
            FilterItemCollection fc = new FilterItemCollection();
            _AddFilterToCollection(fc, FilterItemJoinType.joinNone, "Type", FilterOperation.opEQ, type);

            ContactContainer cc = (ContactContainer)factoryManager.CreateObjectEx(typeof(ContactContainerClass).GUID, typeof(IPersistentObjectSet).GUID);
            ((ISupportFiltering)cc).Filter = fc;

            BeginEndResult ber;
            return cc.Begin(out ber);
        }

        protected void _AddFilterToCollection(FilterItemCollection collection, FilterItemJoinType joinType, string field, FilterOperation operation, object value)
        {
            collection.Add(joinType, field, operation, value);
        }

        private string _GetSource()
        {
            return ((ProgIdAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ProgIdAttribute))).Value;
        }
    }
}
