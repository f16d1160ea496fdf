/*
 * A forward-only cursor that starts at -1, so the first Next call returns index 0; Skip advances
 * several positions at once.
 */
namespace DorraBex.helper
{
    internal class Pointer {
        private int _pointer = -1;

        internal int Next() {
            _pointer += 1;
            return _pointer;
        }

        internal int Skip(int steps) {
            _pointer += steps;
            return _pointer;
        }

        internal int Peek() {
            return _pointer;
        }
    }
}
