/*
 * Spins the object every frame about AXIS in local space, by Speed times the frame time.
 */
using UnityEngine;

namespace Assets.Script.Tools
{
    class Rotation : MonoBehaviour
    {
    public float Speed = 0.5f;
    public Vector3 AXIS = new Vector3(0, 1, 0);

    void Update()
    {
        transform.RotateAroundLocal(AXIS, Time.deltaTime * Speed);
    }
    }
}
