/*
 * Holds one admin module: a Guid Id created whenever an instance is constructed, a display name, a
 * general Permission flag and one Can_ flag for each kind of action.
 */
namespace Solvono.DataObject.Entities
{
    public class Module
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Can_Accept_Reject { get; set; }
        public bool Can_Active_InActive { get; set; }
        public bool Can_Block_UnBlock { get; set; }
        public bool Can_Create_Update { get; set; }
        public bool Can_Delete { get; set; }
        public bool Can_Verify_UnVerify { get; set; }
        public bool Can_View { get; set; }
        public string Name { get; set; }
        public bool Permission { get; set; }
    }
}
