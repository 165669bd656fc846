/*
 * xUnit tests that drive the company, person and utilities targets with messages built from XML
 * strings and check the Response each call returns. xUnit creates a new instance for every test,
 * so the constructor points AB_DATABASE at a new temporary file each time, and Dispose deletes
 * that file and clears the variable. Success checks the Status attribute and returns the single
 * body element. Error returns the unescaped error text. Insert helpers return the new ID so a test
 * can chain later commands onto it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sage.Messaging;
using Xunit;

//The targets read AB_DATABASE on each call, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace abMiddleLayerTargets.Tests
{
    //Each test on a fresh database file, through the targets as the start joins them.
    public class TargetTests : IDisposable
    {
        /// <summary>
        /// A GUID-named path in the temp folder gives each test its own database, and the file is
        /// absent until something is saved.
        /// </summary>
        private readonly string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        private readonly ABCompanyTarget companies = new ABCompanyTarget();
        private readonly ABPersonTarget persons = new ABPersonTarget();

        public TargetTests()
        {
            // This sets a process-wide variable, which is why parallel test runs are turned off at
            // the top of the file.
            Environment.SetEnvironmentVariable("AB_DATABASE", database);
        }

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so tests whose inserts were all
            // refused still clean up without error.
            File.Delete(database);
            Environment.SetEnvironmentVariable("AB_DATABASE", null);
        }

        private static IMessageTypeDescriptorReader Message(string xml)
        {
            return new MessageTypeDescriptorReader(xml);
        }

        //The body of a success response.
        private static XElement Success(string response)
        {
            XElement retVal = XElement.Parse(response);
            Assert.Equal("Success", (string)retVal.Attribute("Status"));
            // Single throws when the body holds no element or several, so every success response
            // must carry exactly one, for example DeleteResults or empty.
            return retVal.Elements().Single();
        }

        //The text of an error response.
        private static string Error(string response)
        {
            XElement retVal = XElement.Parse(response);
            Assert.Equal("Error", (string)retVal.Attribute("Status"));
            // Value joins the element's text and undoes XML escaping, so an escaped "A&amp;B" in
            // the response comes back as "A&B".
            return retVal.Value;
        }

        private string InsertCompany(string name)
        {
            // The name goes into the message unescaped, so callers must pass text that is already
            // escaped, as the deletion test does.
            return (string)Success(companies.InsertCompany(Message("<Company Name=\"" + name + "\"/>"))).Attribute("ID");
        }

        private string InsertPerson(string name, string companyId)
        {
            // A person's company travels as a nested Company element carrying the company's ID.
            return (string)Success(persons.InsertPerson(Message("<Person Name=\"" + name + "\"><Company ID=\"" + companyId + "\"/></Person>"))).Attribute("ID");
        }

        private static string[] Names(XElement list)
        {
            // Names come back in document order, which lets tests compare them with an array.
            return list.Elements().Select(e => (string)e.Attribute("Name")).ToArray();
        }

        [Fact]
        public void InsertCompany_ReturnsTheSavedCompanyWithItsNewId()
        {
            string response = companies.InsertCompany(Message("<Company Name=\"Acme\"/>"));

            // Source should be the target class's ProgId.
            Assert.Equal("abMiddleLayerTargets.ABCompanyTarget", (string)XElement.Parse(response).Attribute("Source"));
            XElement company = Success(response);
            Assert.Equal("Acme", (string)company.Attribute("Name"));
            // An insert message carries no ID, so a non-empty ID here proves one was assigned.
            Assert.NotEqual("", (string)company.Attribute("ID"));
        }

        [Fact]
        public void GetCompany_ReturnsTheStoredCompany()
        {
            string id = InsertCompany("Acme");

            XElement company = Success(companies.GetCompany(Message("<Company ID=\"" + id + "\"/>")));

            Assert.Equal(id, (string)company.Attribute("ID"));
            Assert.Equal("Acme", (string)company.Attribute("Name"));
        }

        [Fact]
        public void UpdateCompany_SavesTheNewName()
        {
            string id = InsertCompany("Acme");

            XElement updated = Success(companies.UpdateCompany(Message("<Company ID=\"" + id + "\" Name=\"Beta\"/>")));

            Assert.Equal("Beta", (string)updated.Attribute("Name"));
            // Reading the company back checks that the new name was saved, not just echoed in the
            // update's response.
            Assert.Equal("Beta", (string)Success(companies.GetCompany(Message("<Company ID=\"" + id + "\"/>"))).Attribute("Name"));
        }

        [Fact]
        public void DeleteCompany_RemovesIt()
        {
            string id = InsertCompany("Acme");

            Assert.Equal("DeleteResults", Success(companies.DeleteCompany(Message("<Company ID=\"" + id + "\"/>"))).Name.LocalName);
            // Error 56 is what an unknown ID gives, so the company is gone.
            Assert.StartsWith("Error 56:", Error(companies.GetCompany(Message("<Company ID=\"" + id + "\"/>"))));
        }

        [Fact]
        public void GetCompanies_ListsEveryCompany()
        {
            // Before anything is saved the database file does not exist, and the list must still
            // be an empty success.
            Assert.Empty(Success(companies.GetCompanies(Message("<Companies/>"))).Elements());
            InsertCompany("Acme");
            InsertCompany("Beta");

            XElement list = Success(companies.GetCompanies(Message("<Companies/>")));

            Assert.Equal("Companies", list.Name.LocalName);
            // Insertion order is kept: Acme before Beta.
            Assert.Equal(new[] { "Acme", "Beta" }, Names(list));
        }

        [Fact]
        public void InsertPerson_ReturnsTheSavedPersonWithItsNewIdAndCompany()
        {
            string companyId = InsertCompany("Acme");

            XElement person = Success(persons.InsertPerson(Message("<Person Name=\"Ann\"><Company ID=\"" + companyId + "\"/></Person>")));

            Assert.Equal("Ann", (string)person.Attribute("Name"));
            Assert.NotEqual("", (string)person.Attribute("ID"));
            // The response nests the company as an element, matching the way the message sent it.
            Assert.Equal(companyId, (string)person.Element("Company").Attribute("ID"));
        }

        [Fact]
        public void GetPerson_ReturnsTheStoredPerson()
        {
            string companyId = InsertCompany("Acme");
            string id = InsertPerson("Ann", companyId);

            XElement person = Success(persons.GetPerson(Message("<Person ID=\"" + id + "\"/>")));

            Assert.Equal(id, (string)person.Attribute("ID"));
            Assert.Equal("Ann", (string)person.Attribute("Name"));
            Assert.Equal(companyId, (string)person.Element("Company").Attribute("ID"));
        }

        [Fact]
        public void UpdatePerson_SavesTheNewNameAndCompany()
        {
            string id = InsertPerson("Ann", InsertCompany("Acme"));
            string betaId = InsertCompany("Beta");

            // Only Status is checked here; the later GetPerson proves both changes were stored.
            Success(persons.UpdatePerson(Message("<Person ID=\"" + id + "\" Name=\"Anna\"><Company ID=\"" + betaId + "\"/></Person>")));

            XElement person = Success(persons.GetPerson(Message("<Person ID=\"" + id + "\"/>")));
            Assert.Equal("Anna", (string)person.Attribute("Name"));
            Assert.Equal(betaId, (string)person.Element("Company").Attribute("ID"));
        }

        [Fact]
        public void DeletePerson_RemovesIt()
        {
            string id = InsertPerson("Ann", InsertCompany("Acme"));

            Assert.Equal("DeleteResults", Success(persons.DeletePerson(Message("<Person ID=\"" + id + "\"/>"))).Name.LocalName);
            Assert.StartsWith("Error 56:", Error(persons.GetPerson(Message("<Person ID=\"" + id + "\"/>"))));
        }

        [Fact]
        public void GetPersons_AllPersonsListsEveryPersonAndNoCompany()
        {
            Assert.Empty(Success(persons.GetPersons(Message("<Filter Name=\"AllPersons\"/>"))).Elements());
            InsertPerson("Ann", InsertCompany("Acme"));
            InsertPerson("Bob", InsertCompany("Beta"));

            XElement list = Success(persons.GetPersons(Message("<Filter Name=\"AllPersons\"/>")));

            Assert.Equal("Persons", list.Name.LocalName);
            // Acme and Beta share the database file with the persons but must not show up in the
            // Persons list.
            Assert.Equal(new[] { "Ann", "Bob" }, Names(list));
        }

        [Fact]
        public void GetPersons_CompanyFilterListsThatCompanysPersonsOnly()
        {
            string acmeId = InsertCompany("Acme");
            InsertPerson("Ann", acmeId);
            InsertPerson("Bob", InsertCompany("Beta"));

            // Data carries the company ID for the CompanyFilter case, so only Ann, who belongs to
            // Acme, is listed.
            XElement list = Success(persons.GetPersons(Message("<Filter Name=\"CompanyFilter\" Data=\"" + acmeId + "\"/>")));

            Assert.Equal(new[] { "Ann" }, Names(list));
        }

        [Fact]
        public void CopyDatabase_WritesACopyHoldingTheContacts()
        {
            string id = InsertCompany("Acme");
            string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

            // A successful copy answers with an element named empty.
            Assert.Equal("empty", Success(new ABUtilitiesTarget().CopyDatabase(Message("<Location Path=\"" + copy + "\"/>"))).Name.LocalName);

            // Pointing AB_DATABASE at the copy makes GetCompany read from it. Dispose deletes only
            // the original path, so the copy is removed here.
            Environment.SetEnvironmentVariable("AB_DATABASE", copy);
            Assert.Equal("Acme", (string)Success(companies.GetCompany(Message("<Company ID=\"" + id + "\"/>"))).Attribute("Name"));
            File.Delete(copy);
        }

        [Fact]
        public void Insert_RefusesAGivenIdOrAMissingName()
        {
            // Giving an ID on insert is refused with 1201 for a company and 1101 for a person. A
            // missing Name gives 1202 and 1103.
            Assert.StartsWith("Error 1201:", Error(companies.InsertCompany(Message("<Company ID=\"X\" Name=\"Acme\"/>"))));
            Assert.StartsWith("Error 1101:", Error(persons.InsertPerson(Message("<Person ID=\"X\" Name=\"Ann\"/>"))));
            Assert.StartsWith("Error 1202:", Error(companies.InsertCompany(Message("<Company/>"))));
            Assert.StartsWith("Error 1103:", Error(persons.InsertPerson(Message("<Person/>"))));
            // None of the refused inserts may write the database file.
            Assert.False(File.Exists(database));
        }

        [Fact]
        public void UpdateAndDelete_RefuseAnUnknownOrMissingId()
        {
            // An ID such as "{0}" that matches nothing, and a message with no ID at all, both give
            // error 56 for update and delete.
            Assert.StartsWith("Error 56:", Error(companies.UpdateCompany(Message("<Company ID=\"{0}\" Name=\"Beta\"/>"))));
            Assert.StartsWith("Error 56:", Error(companies.DeleteCompany(Message("<Company/>"))));
            Assert.StartsWith("Error 56:", Error(persons.UpdatePerson(Message("<Person Name=\"Anna\"/>"))));
            Assert.StartsWith("Error 56:", Error(persons.DeletePerson(Message("<Person ID=\"{0}\"/>"))));
        }

        [Fact]
        public void Commands_RefuseAMessageWithoutTheirNode()
        {
            Func<IMessageTypeDescriptorReader, string>[] commands =
            {
                companies.InsertCompany, companies.GetCompany, companies.UpdateCompany, companies.DeleteCompany,
                persons.InsertPerson, persons.GetPerson, persons.UpdatePerson, persons.DeletePerson
            };

            foreach (Func<IMessageTypeDescriptorReader, string> command in commands)
            {
                // A message whose root is a Filter has no Company or Person node, so each of the
                // eight commands must answer with error 57.
                Assert.StartsWith("Error 57:", Error(command(Message("<Filter Name=\"AllPersons\"/>"))));
            }
        }

        [Fact]
        public void GetPersons_RefusesAMissingOrInvalidFilter()
        {
            // A message without a Filter node, an unknown filter name, and CompanyFilter without
            // Data all give error 1102.
            Assert.StartsWith("Error 1102:", Error(persons.GetPersons(Message("<Person/>"))));
            Assert.StartsWith("Error 1102:", Error(persons.GetPersons(Message("<Filter Name=\"Everyone\"/>"))));
            Assert.StartsWith("Error 1102:", Error(persons.GetPersons(Message("<Filter Name=\"CompanyFilter\"/>"))));
        }

        [Fact]
        public void CopyDatabase_RefusesNoPathAndReportsAFailedCopy()
        {
            InsertCompany("Acme");
            ABUtilitiesTarget utilities = new ABUtilitiesTarget();

            Assert.StartsWith("Error 501:", Error(utilities.CopyDatabase(Message("<Location/>"))));
            // Both a Location without a Path and a message with no Location give error 501.
            Assert.StartsWith("Error 501:", Error(utilities.CopyDatabase(Message("<Path/>"))));
            // The destination lies under the database file as if it were a folder, so the copy
            // fails. Only a non-empty error is required, with no fixed number.
            Assert.NotEmpty(Error(utilities.CopyDatabase(Message("<Location Path=\"" + Path.Combine(database, "copy.xml") + "\"/>"))));
        }

        [Fact]
        public void DeleteCompany_IsPreventedWhilePersonsBelongToIt()
        {
            // The name is sent escaped and stored as "A&B <Co>". The error must contain the plain
            // name once parsed, end with " prevented the deletion", and leave the company in
            // place.
            string id = InsertCompany("A&amp;B &lt;Co&gt;");
            InsertPerson("Ann", id);

            string error = Error(companies.DeleteCompany(Message("<Company ID=\"" + id + "\"/>")));

            Assert.Contains("A&B <Co>", error);
            Assert.EndsWith(" prevented the deletion", error);
            Assert.Equal("A&B <Co>", (string)Success(companies.GetCompany(Message("<Company ID=\"" + id + "\"/>"))).Attribute("Name"));
        }
    }
}
