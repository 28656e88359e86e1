/*
 * Holds a square's colour code and its index among the spawned squares.
 */
using UnityEngine;

namespace Challenges.Scripts
{
    public class SquareScript : MonoBehaviour
    {
        public int code;
        public int id;
    }
}
