// Stand-in for the third-party UI particle component (Particle2DUGUI): nothing is drawn; Play is remembered.
using UnityEngine;

public partial class Particle2DUGUI : MonoBehaviour
{
    public bool isPlaying { get; private set; }

    public void Play() { isPlaying = true; }
}
