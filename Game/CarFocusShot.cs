/*
 * Keeps a driver callout rig on one car. FocusOn stores the car, fills its name, rank, icon and
 * own-player animator flag, and sets every palette tinter below it, inactive ones included, to the
 * player or rival team. Update then copies the car's position and text each frame.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class CarFocusShot : MonoBehaviour
{	
	public Cinemachine.CinemachineVirtualCamera m_camera;

    [SerializeField] private Text m_driverName;
	[SerializeField] private Text m_driverRank;
	[SerializeField] private ZalnoviaImage m_driverIcon;
	[SerializeField] private Animator m_animator;
	private ClientCar m_car;
    
	public void FocusOn(ClientCar car)
	{
        var isOwnPlayer = car.IsLocalPlayer;

		m_car = car;
		UpdateCar();
			
		// The rig keeps this fixed yaw while it follows the car's position.
		transform.rotation = Quaternion.Euler( 0.0f, 90.0f, 0.0f);
       
		m_driverIcon.sprite = Resources.Load<Sprite>(car.DriverIcon);
		m_animator.SetBool("IsOwnPlayer", isOwnPlayer);
        
        var paletteTinters = GetComponentsInChildren<PaletteTinter>(true);
        var driverImageType = isOwnPlayer ? Palette.EItemType.PlayerTeam : Palette.EItemType.RivalTeam;
        foreach (var paletteTinter in paletteTinters)
        {
            paletteTinter.ItemType = driverImageType;
        }
	}
		
	private void Update()
	{
		if (m_car != null)
		{
			UpdateCar();
		}
	}

	private void UpdateCar()
	{
        transform.position = m_car.transform.position;
		m_driverName.text = m_car.DriverNameAbbreviated;
		m_driverRank.text = m_car.RaceRank.ToOrdinal();
	}
}
