/*
 * Container component that closes AirshipUIContainerBase over IAirshipUIComponent, one per object.
 */
using UnityEngine;
using Corale.Colore.Annotations;

namespace BC
{
	[AddComponentMenu("Airship/AirshipUIContainer")]
	[DisallowMultipleComponent]
	public class AirshipUIContainer : AirshipUIContainerBase<IAirshipUIComponent>
	{

	}
}
