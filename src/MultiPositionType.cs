/// <summary>
/// Multi-positioning mode of a sound.
///
/// Enums:
/// - MultiPositionType_SingleSource - Standard 3D sound.  No multi-positioning.
/// - MultiPositionType_MultiSources - The event is played simultaneously at each
///   of the source positions.
/// - MultiPositionType_MultiDirections - All sounds are played from
///   the same emitter position, but the directions are provided relative to that position.
/// </summary>
public enum MultiPositionType
    {
            /// <summary>
            /// Numbers the three sound multi-positioning modes explicitly as 0, 1 and 2.
            /// SingleSource is 0, so a field left at its default means single-source playback.
            /// </summary>
            MultiPositionType_SingleSource          = 0,
            MultiPositionType_MultiSources          = 0x1,
            MultiPositionType_MultiDirections       = 0x2
        }
