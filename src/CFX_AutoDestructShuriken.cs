using UnityEngine;
using System.Collections;

/// <summary>
/// Automatically destroys a GameObject (and it's children) once the ParticleSystem has finished playing.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour {
	#region Public Fields
	
	/// <summary>
	/// If True, the GameObject will only be deactivated instead of destroyed. This can be used in combination with Object Pooling.
	/// </summary>
	public bool OnlyDeactivate;
	#endregion
	
	void OnEnable() {
	    // Restarted on every enable, so a pooled object deactivated here is watched again when
	    // reused.
	    StartCoroutine("CheckIfAlive");
	}
	
	IEnumerator CheckIfAlive ()
	{
		while(true) {
			// IsAlive(true) also counts child systems; checked every half second.
			yield return new WaitForSeconds(0.5f);
			if(!GetComponent<ParticleSystem>().IsAlive(true))
			{
				if(OnlyDeactivate)
				{
					gameObject.SetActive(false);
				}
				else
				{
					Destroy(gameObject);
				}
				break;
			}
		}
	}
}
