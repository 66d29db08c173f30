/*
 * Camera control contract for starting and stopping the camera, capturing normal or boomerang
 * shots, switching cameras and toggling flash.
 */
namespace JalreRex.Interfaces
{
    public interface ICameraOperation
    {
        void TakePicture();

        void SwitchCamera();

        void ChangeFlash();

        bool IsFlashOn();

        void StartCamera();

        void StopCamera();

        void TakeBoomerangPicture();
    }
}
