/*
 * Object graph for a user's domain data. Self holds the user's own person record and aliases.
 * Related entries each pair another person with a relationship that has source and target
 * references and roles. Fields declared as object accept any JSON value: Newtonsoft stores
 * primitives as .NET values and objects or arrays as JToken instances.
 */
namespace SmartApp.Core.Services.Onboarding
{
    public class GetUserDomainData
    {
        public Self self { get; set; }
        public Related[] related { get; set; }
    }

    public class Self
    {
        public Actual actual { get; set; }
        public Alias[] aliases { get; set; }
    }

    /// <summary>
    /// Person record with a typed PersonRole array and a string _rev, unlike Alias.
    /// </summary>
    public class Actual
    {
        public string givenName { get; set; }
        public string familyName { get; set; }
        public string otherName { get; set; }
        public object preferredName { get; set; }
        public string dateBirth { get; set; }
        public object dateDeath { get; set; }
        public object title { get; set; }
        public object gender { get; set; }
        public object suffix { get; set; }
        public PersonRole[] personRoles { get; set; }
        public string _id { get; set; }
        public string _rev { get; set; }
        public string belongsTo { get; set; }
        public LastModified lastModified { get; set; }
        public Schema schema { get; set; }

    }

    /// <summary>
    /// Has the same person fields as Actual plus ref_Person, but otherName, personRoles and _rev
    /// are untyped.
    /// </summary>
    public class Alias
    {
        public string ref_Person { get; set; }
        public string givenName { get; set; }
        public string familyName { get; set; }
        public object otherName { get; set; }
        public object preferredName { get; set; }
        public string dateBirth { get; set; }
        public object dateDeath { get; set; }
        public object title { get; set; }
        public object gender { get; set; }
        public object suffix { get; set; }
        public object[] personRoles { get; set; }
        public string _id { get; set; }
        public object _rev { get; set; }
        public string belongsTo { get; set; }
        public LastModified lastModified { get; set; }
        public Schema schema { get; set; }
    }

    /// <summary>
    /// Differs from Lastmodified in PostUserDomainData by the case of its name and by declaring
    /// dateTime as object, so the date is not converted to a fixed type.
    /// </summary>
    public class LastModified
    {
        public Schema schema { get; set; }
        public object dateTime { get; set; }
        public string ref_User { get; set; }
        public string ref_Client { get; set; }
        public string clientVersion { get; set; }
        public string context { get; set; }
    }

    public class Related
    {
        public Relationship relationship { get; set; }
        public Person person { get; set; }
    }

    /// <summary>
    /// Reuses the Relationshiprole type from the post model; _id, _rev and belongsTo are untyped
    /// here.
    /// </summary>
    public class Relationship
    {
        public Relationshiprole[] relationshipRoles { get; set; }
        public string ref_Source { get; set; }
        public string ref_Target { get; set; }
        public object _id { get; set; }
        public object _rev { get; set; }
        public object belongsTo { get; set; }
        public LastModified lastModified { get; set; }
        public Schema schema { get; set; }
    }

    /// <summary>
    /// Same shape as Self, used for each related person.
    /// </summary>
    public class Person
    {
        public Actual actual { get; set; }
        public Alias[] aliases { get; set; }
    }
}
