/*
 * Declares an empty Photon network behaviour with no fields or callbacks of its own.
 */
using UnityEngine;
using Telranex;

public class ConveyorsSystem : Photon.PunBehaviour
{

}
