/*
 * Each LateUpdate, in the editor too, caps the start-color alpha of every live particle at the
 * value given to setAlpha; particles already below the cap keep their own alpha.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(ParticleSystem))]
public class ElfParticleAlphaCtrl : MonoBehaviour, IElfColorCtrl {
	ParticleSystem particle;
	ParticleSystem.Particle[] pArr;
	float playerAlpha = 1;
	
	void Awake(){
		particle = GetComponent<ParticleSystem>();
		// The buffer is sized to the system's maximum particle count at Awake.
		pArr = new ParticleSystem.Particle[particle.maxParticles];
	}
	
	void LateUpdate(){
		int count = particle.GetParticles(pArr);
		for (int i = 0; i < count; i ++) {
			Color c = (Color)pArr[i].startColor;
			if (c.a > playerAlpha){
				c.a = playerAlpha;
			}
			pArr[i].startColor = c;
		}
		particle.SetParticles(pArr, count);
	}
	#region IElfColorCtrl implementation
	public void setAlpha (float a)
	{
		playerAlpha = a;
	}
	#endregion
	
}
