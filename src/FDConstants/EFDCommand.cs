/*
 * Command codes that the application posts as a message's wParam to its callback window.
 */
namespace FDConstants
{
    enum EFDCommand
    {
        CHANGE_FOCUS = 0,
        DICTATION = 1,
        TEXTSELECTION = 2,
        GRAMMAR = 3,
    }

}
