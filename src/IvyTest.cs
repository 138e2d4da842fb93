/*
 * Component whose Start does nothing.
 */
using UnityEngine;

public class IvyTest : MonoBehaviour {

    void Start () {

    }
}
