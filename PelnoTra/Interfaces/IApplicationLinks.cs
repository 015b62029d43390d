/*
 * Declares four parameterless actions tied to app, location, camera and photo settings.
 */
namespace PelnoTra.Interfaces
{
    public interface IApplicationLinks
    {
        void OpenAppSettings();
        void LocationServicesSettings();
        void CameraSettings();
        void PhotosSettings();
    }
}
