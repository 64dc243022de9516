/*
 * An empty MonoBehaviour: it adds no fields or behaviour to its GameObject.
 */
using UnityEngine;

public class CelestialCoordinates : MonoBehaviour
{
}
