//Stand-in for Interop.ABBusinessLayer, the address book's business layer: companies and persons kept in one XML file,
//whose path is the environment variable AB_DATABASE (default ab.xml in the working directory), read and written on each call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Interop.tsMiddleLayer;
using Interop.tsMiddleLayerBusiness;

namespace Interop.ABBusinessLayer
{
    public enum ContactTypeEnum
    {
        contactTypeCompany,
        contactTypePerson
    }

    //What a company and a person have in common.
    public interface IContact
    {
        string ID { get; }
        string Name { get; set; }

        //Blank contact with a new unique ID.
        void New();

        //Throws for an unknown or empty ID.
        void Load(string id);

        void Save();
        void Delete();
        bool CanDelete(out string reason);
    }

    public interface ICompany : IContact
    {
    }

    public interface Company : ICompany
    {
    }

    public interface IPerson2 : IContact
    {
        string CompanyID { get; set; }
    }

    public interface Person : IPerson2
    {
    }

    public interface ContactContainer : IPersistentObjectSet, ISupportFiltering
    {
    }

    public interface IABDatabaseUtilities
    {
        void CopyDatabase(string path);
    }

    internal static class AddressBookFile
    {
        public static string Path
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("AB_DATABASE");
                return string.IsNullOrEmpty(path) ? "ab.xml" : path;
            }
        }

        public static XElement Read()
        {
            return File.Exists(Path) ? XElement.Load(Path) : new XElement("AddressBook");
        }

        public static void Write(XElement book)
        {
            book.Save(Path);
        }
    }

    //One stored contact: a Contact element with its fields as attributes.
    public abstract class ContactBase : IContact
    {
        internal XElement Row;

        internal abstract ContactTypeEnum Type { get; }

        public string ID
        {
            get { return _Get("ID"); }
        }

        public string Name
        {
            get { return _Get("Name"); }
            set { Row.SetAttributeValue("Name", value); }
        }

        public void New()
        {
            Row = new XElement("Contact", new XAttribute("Type", Type), new XAttribute("ID", Guid.NewGuid().ToString("B").ToUpperInvariant()), new XAttribute("Name", ""));
        }

        public void Load(string id)
        {
            XElement stored = _Find(AddressBookFile.Read(), id);
            if (stored == null)
            {
                throw new ArgumentException("No " + Type + " has the ID '" + id + "'.");
            }
            Row = stored;
        }

        public void Save()
        {
            XElement book = AddressBookFile.Read();
            XElement stored = _Find(book, ID);
            if (stored == null)
            {
                book.Add(Row);
            }
            else
            {
                stored.ReplaceWith(Row);
            }
            AddressBookFile.Write(book);
        }

        public void Delete()
        {
            XElement book = AddressBookFile.Read();
            _Find(book, ID)?.Remove();
            AddressBookFile.Write(book);
        }

        public virtual bool CanDelete(out string reason)
        {
            reason = "";
            return true;
        }

        protected string _Get(string field)
        {
            return (string)Row.Attribute(field) ?? "";
        }

        private XElement _Find(XElement book, string id)
        {
            return book.Elements().FirstOrDefault(e => (string)e.Attribute("ID") == id && (string)e.Attribute("Type") == Type.ToString());
        }
    }

    public class CompanyClass : ContactBase, Company
    {
        internal override ContactTypeEnum Type
        {
            get { return ContactTypeEnum.contactTypeCompany; }
        }

        //A company that persons still name as their company can't be deleted.
        public override bool CanDelete(out string reason)
        {
            int persons = AddressBookFile.Read().Elements().Count(e => (string)e.Attribute("Type") == ContactTypeEnum.contactTypePerson.ToString() && (string)e.Attribute("CompanyID") == ID);
            reason = persons == 0 ? "" : persons + " person(s) belonging to company '" + Name + "'";
            return persons == 0;
        }
    }

    public class PersonClass : ContactBase, Person
    {
        internal override ContactTypeEnum Type
        {
            get { return ContactTypeEnum.contactTypePerson; }
        }

        public string CompanyID
        {
            get { return _Get("CompanyID"); }
            set { Row.SetAttributeValue("CompanyID", value); }
        }
    }

    public class ContactContainerClass : ContactContainer
    {
        public FilterItemCollection Filter { get; set; }

        //The stored contacts whose fields equal every filter item's value.
        public IPersistentObjectIterator Begin(out BeginEndResult result)
        {
            List<object> matches = new List<object>();
            foreach (XElement row in AddressBookFile.Read().Elements())
            {
                if (Filter.Items.All(item => (string)row.Attribute(item.Key) == Convert.ToString(item.Value, CultureInfo.InvariantCulture)))
                {
                    ContactBase contact = (string)row.Attribute("Type") == ContactTypeEnum.contactTypeCompany.ToString() ? new CompanyClass() : new PersonClass();
                    contact.Row = row;
                    matches.Add(contact);
                }
            }
            result = matches.Count > 0 ? BeginEndResult.finERCFoundResult : BeginEndResult.finERCNotFoundResult;
            return new ContactIterator(matches);
        }
    }

    internal class ContactIterator : IPersistentObjectIterator
    {
        private readonly List<object> _objects;
        private int _index;

        public ContactIterator(List<object> objects)
        {
            _objects = objects;
        }

        public object Object
        {
            get { return _index < _objects.Count ? _objects[_index] : null; }
        }

        public bool Next()
        {
            _index++;
            return _index < _objects.Count;
        }
    }

    public class ABDatabaseUtilitiesClass : IABDatabaseUtilities
    {
        public void CopyDatabase(string path)
        {
            File.Copy(AddressBookFile.Path, path, true);
        }
    }
}
