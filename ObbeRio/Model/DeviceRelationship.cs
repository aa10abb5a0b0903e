/*
 * Device relationship states; NotSet is zero, the default for unassigned fields.
 */
namespace ObbeRio.Model.Devices
{
    public enum EDeviceRelationship
    {
        NotSet = 0,
        Indeterminate = 1,
        ParentRoot = 2,
        Standalone = 3,
        Child = 4
    }
}
