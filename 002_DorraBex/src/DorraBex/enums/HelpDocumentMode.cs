/*
 * Help document kinds PDF, IMAGE or NONE, implicitly numbered 0 to 2.
 */
namespace DorraBex.enums
{
    enum HelpDocumentMode
    {
        PDF,
        IMAGE,
        NONE
    }
}
