namespace NewtonLevel
{
	/// <summary>
	/// Collision groups of the level's geometry. Geoms sharing a non-zero group never collide with
	/// each other; group 1 is taken by ragdoll parts.
	/// </summary>
	public enum LevelCollisionGroups
	{
		/// <summary>
		/// Enemy bodies and their helper geoms, so enemies pass through each other.
		/// </summary>
		NoPlayerCollision = 2,
	}
}
