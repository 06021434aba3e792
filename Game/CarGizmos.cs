/*
 * Holds a ServerCar reference and a ClientCar field and exposes both through read-only properties.
 */
using QuaroLia;
using UnityEngine;

[RequireComponent(typeof(ClientCar))]
public class CarGizmos : MonoBehaviour
{
    public ServerCar m_serverCar = null;
    ClientCar m_clientCar = null;
    public ServerCar ServerCar { get { return m_serverCar; } }
    public ClientCar ClientCar { get { return m_clientCar; } }

}
