/*
 * Intro steps START to DONE coded 0 to 3, with NONE as -1.
 */
namespace DorraBex.enums
{
    enum IntroStep
    {
        NONE = -1,
        START = 0,
        PRIVACY = 1,
        DOWNLOAD = 2,
        DONE = 3
    }
}
