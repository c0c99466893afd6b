/*
 * The four playable characters; Tera passes Character.TERA to its base.
 */
namespace Firebird
{
    enum Character
    {
        NOX,
        CALEO,
        VITREUS,
        TERA
    }
}
