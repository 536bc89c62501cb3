// Stand-in for the IFC framework's actors (Autodesk.Aec.Ifc.FrameWork): persons, organizations,
// persons in organizations, their roles and addresses, the owner history of the file and the
// assignment of actors to the project.
using System;

namespace Autodesk.Aec.Ifc.FrameWork
{
    /// <summary>
    /// Plain data holders for the actors of an IFC file (roles, addresses, persons, organizations
    /// and their pairings), the owner history and the assignment of an actor to an object; Dispose
    /// here only sets the linked objects to null, and CreationDate is the local time at which the
    /// owner history is constructed.
    /// </summary>
    public class FwRole : FwEntity
    {
        public FwRole(enumIfcRole role, string userdefinedRole, string roleDescription)
        {
            Role = role; UserdefinedRole = userdefinedRole; RoleDescription = roleDescription;
        }

        public enumIfcRole Role { get; private set; }
        public string UserdefinedRole { get; private set; }
        public string RoleDescription { get; private set; }
    }

    /// A postal or telecom address.
    public abstract class FwAddress : FwEntity, IDisposable
    {
        public string Description { get; set; }
        public void Dispose() { }
    }

    public class FwPostalAddress : FwAddress
    {
        public string InternalLocation { get; set; }
        public string BuildingAddress { get; set; }
        public string PostalBox { get; set; }
        public string Town { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class FwTelecomAddress : FwAddress
    {
        public string TelephoneNumbers { get; set; }
        public string FacsimileNumbers { get; set; }
        public string PagerNumber { get; set; }
        public string ElectronicMailAddresses { get; set; }
        public string WwwHomePageURL { get; set; }
    }

    public class FwPerson : FwEntity, IDisposable
    {
        public FwPerson(string id, string familyName, string givenName, string middleNames, string prefixTitles, string suffixTitles)
        {
            Id = id; FamilyName = familyName; GivenName = givenName; MiddleNames = middleNames; PrefixTitles = prefixTitles; SuffixTitles = suffixTitles;
        }

        public string Id { get; set; }
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string MiddleNames { get; set; }
        public string PrefixTitles { get; set; }
        public string SuffixTitles { get; set; }
        public FwRole Role { get; set; }
        public FwAddress Address { get; set; }

        public void Dispose() { Role = null; Address = null; }
    }

    public class FwOrganization : FwEntity, IDisposable
    {
        public FwOrganization(string id, string name, string description) { Id = id; Name = name; Description = description; }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public FwRole Role { get; set; }
        public FwAddress Address { get; set; }

        public void Dispose() { Role = null; Address = null; }
    }

    public class FwPersonAndOrganization : FwEntity, IDisposable
    {
        public FwPerson Person { get; set; }
        public FwOrganization Organization { get; set; }
        public FwRole Role { get; set; }

        public void Dispose() { Person = null; Organization = null; Role = null; }
    }

    /// Who wrote the file with which application (IfcOwnerHistory).
    public class FwOwnerHistoryAttr
    {
        public FwOwnerHistoryAttr(string appId, string appVersion, string appName, string osPlatform, FwPersonAndOrganization owningUser)
        {
            ApplicationId = appId; ApplicationVersion = appVersion; ApplicationName = appName; OsPlatform = osPlatform; OwningUser = owningUser;
            OwningApplicationDeveloper = owningUser == null ? null : owningUser.Organization;
        }

        /// The owning user made of the organization and the person given by their names.
        public FwOwnerHistoryAttr(string orgId, string orgName, string orgDescription, string appId, string appVersion, string appName,
            string osPlatform, string owningPerson)
        {
            var organization = new FwOrganization(orgId, orgName, orgDescription);
            ApplicationId = appId; ApplicationVersion = appVersion; ApplicationName = appName; OsPlatform = osPlatform;
            OwningApplicationDeveloper = organization;
            OwningUser = new FwPersonAndOrganization { Person = new FwPerson(owningPerson, owningPerson, null, null, null, null), Organization = organization };
        }

        public string ApplicationId { get; private set; }
        public string ApplicationVersion { get; private set; }
        public string ApplicationName { get; private set; }
        public string OsPlatform { get; private set; }
        public FwOrganization OwningApplicationDeveloper { get; private set; }
        public FwPersonAndOrganization OwningUser { get; private set; }
        public DateTime CreationDate { get; } = DateTime.Now;
    }

    /// An actor (person, organization or both, in a role) assigned to an object (IfcRelAssignsToActor).
    public class FwRelAssignsToActor : FwEntity
    {
        public string odInstance_Id { get { return GetOdIfcLineNumber().ToString(); } }
        public string name { get; set; }
        public string description { get; set; }
        public FwPerson person { get; set; }
        public FwOrganization organization { get; set; }
        public FwPersonAndOrganization personAndOrganization { get; set; }
        public FwRole actingRole { get; set; }
        /// The object the actor is assigned to.
        public FwObjectBase RelatedObject { get; set; }
    }
}
