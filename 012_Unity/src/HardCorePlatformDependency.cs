/*
 * A component that deactivates its GameObject on enable unless the detected manufacturer meets the
 * chosen condition.
 */
using UnityEngine;

[AddComponentMenu( "HardCore/Platform/Dependency" )]
public class HardCorePlatformDependency : MonoBehaviour 
{
	public enum PlatformDependence
	{
		IfManufacturerIs,
		IfManufacturerIsNot
	}
		
	public PlatformDependence		Dependence;
	public HardCore.Unity.Manufacturer	Manufacturer;

	void OnEnable()
	{
		// E.g. IfManufacturerIsNot Apple on an iPhone: true != false, so the object deactivates.
		if( HardCore.Unity.Platform.Manufacturer == Manufacturer != (Dependence == PlatformDependence.IfManufacturerIs) )
			gameObject.SetActive( false );
	}
}
