/*
 * Contract for anything that reacts to an InputState through HandleInput.
 */
using Talmevik;

namespace Firebird
{
    interface PlayerTag
    {
        void HandleInput(InputState input);
    }
}
