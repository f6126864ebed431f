/*
 * Describes one cascade level: its splash pattern, direction flags, radius, number of tiles
 * destroyed and delay per explosion. Four such levels are kept in an array hidden from the
 * Inspector.
 */
using System;
using UnityEngine;

public partial class PlayerProfile : MonoBehaviour {
	[Serializable]
	public class CascadeLevel {
		public enum SplashPatternEnum {
			Line,
			Circular,
			WholeBoard
		}
		public SplashPatternEnum SplashPattern;
		public bool Vertical = false;
		public bool Horizontal = true;
		public int Radius = 1;
		public int QuantityDestroyed = 8;
		public float DelayPerExplosion = 0.08f;
		public CascadeLevel( ) {}
	}
	
	[HideInInspector]
	public CascadeLevel[] CascadeEffects = new CascadeLevel[4];
}
