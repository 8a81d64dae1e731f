/*
 * Object graph for a user-domain payload with two halves. User-captured data holds a recipient and
 * a relationship role. Device-captured data holds a reference to the recipient plus device
 * entries, each with its own relationship role. Most records share one envelope: a Schema, an _id
 * and _rev pair, lastModified and originator audit blocks, and a documentState. Property names are
 * lowercase because Newtonsoft writes property names as declared unless a JsonProperty attribute
 * overrides them.
 */
namespace SmartApp.Core.Services.Onboarding
{
    public class PostUserDomainData
    {
        public Usercaptureddata userCapturedData { get; set; }
        public Devicecaptureddata deviceCapturedData { get; set; }
    }

    public class Usercaptureddata
    {
        public Recipient recipient { get; set; }
        public Relationshiprole relationshipRole { get; set; }
    }

    public class Recipient
    {
        public Schema schema { get; set; }
        public string _id { get; set; }
        public string _rev { get; set; }
        public Lastmodified lastModified { get; set; }
        public Originator originator { get; set; }
        public string documentState { get; set; }
        public string givenName { get; set; }
        public string familyName { get; set; }
        public string otherName { get; set; }
        public string preferredName { get; set; }
        public string dateBirth { get; set; }
        public string dateDeath { get; set; }
        public string title { get; set; }
        public string gender { get; set; }
        public string suffix { get; set; }
        public PersonRole[] personRoles { get; set; }
    }

    public class Schema
    {
        /// <summary>
        /// Sets schema to "Callano" on every instance built here. Only class and version come from
        /// the caller, and schema stays settable afterwards.
        /// </summary>
        public Schema(string _class, string version)
        {
            schema = "Callano";
            this._class = _class;
            this.version = version;
        }

        public string schema { get; set; }
        /// <summary>
        /// Maps _class to the JSON key "class", which is a reserved word in C#.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "class")]
        public string _class { get; set; }
        public string version { get; set; }
    }
    /// <summary>
    /// Has the same fields as Originator. It is a different type from LastModified in the same
    /// namespace, which declares dateTime as object.
    /// </summary>
    public class Lastmodified
    {
        public Schema schema { get; set; }
        /// <summary>
        /// Because this is a non-nullable DateTime, an unset value is written as DateTime.MinValue
        /// rather than omitted.
        /// </summary>
        public System.DateTime dateTime { get; set; }
        public string ref_User { get; set; }
        public string ref_Client { get; set; }
        public string clientVersion { get; set; }
        public string context { get; set; }
    }

    public class Originator
    {
        public Schema schema { get; set; }
        public System.DateTime dateTime { get; set; }
        public string ref_User { get; set; }
        public string ref_Client { get; set; }
        public string clientVersion { get; set; }
        public string context { get; set; }
    }

    public class Relationshiprole
    {
        public Schema schema { get; set; }
        public Lastmodified lastModified { get; set; }
    }

    public class Devicecaptureddata
    {
        public Recipientref recipientRef { get; set; }
        public Device[] devices { get; set; }
    }

    /// <summary>
    /// Repeats Recipient's fields and adds ref_Person, but declares personRoles as an untyped
    /// object array.
    /// </summary>
    public class Recipientref
    {
        public Schema schema { get; set; }
        public string _id { get; set; }
        public string _rev { get; set; }
        public Lastmodified lastModified { get; set; }
        public Originator originator { get; set; }
        public string documentState { get; set; }
        public string givenName { get; set; }
        public string familyName { get; set; }
        public string otherName { get; set; }
        public string preferredName { get; set; }
        public string dateBirth { get; set; }
        public string dateDeath { get; set; }
        public string title { get; set; }
        public string gender { get; set; }
        public string suffix { get; set; }
        public object[] personRoles { get; set; }
        public string ref_Person { get; set; }
    }

    public class PersonRole
    {
        public Schema schema { get; set; }
    }

    /// <summary>
    /// Each element of the devices array wraps a Device1 under the key device, together with a
    /// relationshipRole.
    /// </summary>
    public class Device
    {
        public Device1 device { get; set; }
        public Relationshiprole relationshipRole { get; set; }
    }

    /// <summary>
    /// Uses the same envelope as Recipient, plus a serial number, a product code and DeviceRole
    /// entries that carry only a Schema.
    /// </summary>
    public class Device1
    {
        public Schema schema { get; set; }
        public string _id { get; set; }
        public string _rev { get; set; }
        public Lastmodified lastModified { get; set; }
        public Originator originator { get; set; }
        public string documentState { get; set; }
        public string serialNumber { get; set; }
        public string productCode { get; set; }
        public DeviceRole[] deviceRoles { get; set; }
    }

    public class DeviceRole
    {
        public Schema schema { get; set; }
    }
}
