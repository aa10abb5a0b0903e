/*
 * Camera movement directions, each split into a start and stop value.
 */
namespace ObbeRio.Model.Cameras
{
    public enum EPanCameraDirection
    {
        unspecified = 0,
        upstart, upstop,
        downstart, downstop,
        leftstart, leftstop,
        rightstart, rightstop
    }
}
