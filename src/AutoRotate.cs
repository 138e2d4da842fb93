/*
 * Spins its object continuously around one local axis at angularSpeed degrees per second.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour
{
    public enum Axis
    {
        X,
        Y,
        Z
    }

    private Transform trans;

    public Axis axis = Axis.Y;
    public float angularSpeed = 100;

    private void Awake()
    {
        trans = transform;
    }

    void Update()
    {
        // Multiplying by Time.deltaTime keeps the speed independent of frame rate. A negative
        // angularSpeed spins the other way.
        switch (axis)
        {
            case Axis.X:
                trans.Rotate(angularSpeed * Time.deltaTime, 0.0f, 0.0f);
                break;
            case Axis.Y:
                trans.Rotate(0.0f, angularSpeed * Time.deltaTime, 0.0f);
                break;
            case Axis.Z:
                trans.Rotate(0.0f, 0.0f, angularSpeed * Time.deltaTime);
                break;
        }
    }
}
