/*
 * Serializable inspector group of accent AudioSource arrays, one per lock-on subdivision from
 * quarter to thirty-second notes, with 1/12 and 1/24 covering triplets, plus a global timing type.
 * Each array is followed by a public int marked HideInInspector, which Unity still serializes but
 * does not show in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class Accents
    
{
	
		[Tooltip("Timing type, straight refers to normal (non-triplet) time, adjust globally the enemy lock-ons for 8th and 16th.")]
		public ETimingType	timing;	
	
	
		// Accents
	
		[Tooltip("Accents to use for 1/4 note lock-ons")]
		public	AudioSource[]	accents_1_4;
		[HideInInspector] public int	active1_4;
	
		
		[Tooltip("Accents to use for 1/8 note lock-ons")]
		public	AudioSource[]	accents_1_8;
		[HideInInspector] public int	active1_8;
	
		
		[Tooltip("Accents to use for 1/12 note lock-ons (triplets)")]
		public	AudioSource[]	accents_1_12;
		[HideInInspector] public int	active1_12;
		
		
		
		[Tooltip("Accents to use for 1/16 note lock-ons")]
		public	AudioSource[]	accents_1_16;
		[HideInInspector] public int	active1_16;
		
		
		[Tooltip("Accents to use for 1/24 note lock-ons (triplets)")]
		public	AudioSource[]	accents_1_24;
		[HideInInspector] public int	active1_24;
		
		
		[Tooltip("Accents to use for 1/32 note lock-ons")]
		public	AudioSource[]	accents_1_32;
		[HideInInspector] public int	active1_32;	
		
}
