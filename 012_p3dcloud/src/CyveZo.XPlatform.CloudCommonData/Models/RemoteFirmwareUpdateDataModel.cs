/*
 * Wraps remote firmware update entries and their release notes in list-holding collections; the
 * two item types declare no members of their own.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RemoteFirmwareUpdateDataModel
    {
    }

    public class RemoteFirmwareUpdateDataModelCollection
    {
        public List<RemoteFirmwareUpdateDataModel> RFUs { get; set; }
    }

    public class RFUReleaseNotesDataModel
    {
    }

    public class RFUReleaseNotesDataModelCollection
    {
        public List<RFUReleaseNotesDataModel> ReleaseNotesList { get; set; }
    }
}
