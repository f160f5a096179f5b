/// <summary>
/// Values are 0, 1 and 2, so allFaces is its own value, not the other two combined.
/// </summary>
public enum Faces
{insideFaces, outsideFaces, allFaces}

/// <summary>
/// Same members and order as ProjectilePhase, but a separate type, so converting between them needs
/// a cast.
/// </summary>
public enum GlobProjectilePhase
{idle, launching, buildUp, attack, destroyed, missed}  // used to switch between projectile states
