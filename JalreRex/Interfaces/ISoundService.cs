/*
 * Sound contract with a single operation that plays the button-click effect.
 */
namespace JalreRex.Interfaces
{
    public interface ISoundService
    {
        void PlayButtonClick();
    }
}
