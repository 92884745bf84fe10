/*
 * Contract for something that can play a beep sound.
 */
namespace TabCommon {

    public interface ISound {
        void PlayBeep();
    }
}
