/*
 * The start and pause screen's flag. This edition has no start or pause screen, so Showing stays
 * false and the rider's controls, the traffic and the voxel streaming always run.
 */

/// <summary>
/// Startskærm: er start- eller pauseskærmen fremme? Aldrig i denne udgave.
/// </summary>
public static class StartScreen
{
    public static bool Showing { get { return false; } }
}
