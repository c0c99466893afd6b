/*
 * Names four explosion elements: fire, shadow, ice and lightning.
 */
namespace Firebird
{
    enum ExplosionType
    {
        Fire,
        Shadow,
        Ice,
        Lightning
    }
}
