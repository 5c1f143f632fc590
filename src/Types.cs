/*
 * Enumerations shared across the SpacePlanner namespace for object change events, check states,
 * curve health outcomes, curve kinds, solution triggers and UI interaction modes.
 */
namespace SpacePlanner
{
    public enum ObjectWatcher
    {
        None,
        Added,
        Removed,
        Undeleted,
        Modified,
    }
    public enum CheckFlag
    {
        /// <summary>
        /// Explicit values make the sign meaningful when cast to int: positive for all, zero for
        /// some, negative for none.
        /// </summary>
        CheckedAll = 1,
        CheckedSome = 0,
        Unchecked = -1
    }
    public enum CrvHealthResult
    {
        /// <summary>
        /// Healthy is the first member with value 0, so a default CrvHealthResult reads as Healthy.
        /// </summary>
        Healthy,
        ZeroThicknessWall,
        NullCurve,
        InvalidCurve,
        ShortCurve,
        OffsetSelfIntersect,
        KinkOffset,
        ExcessiveOffsets,
        SelfClosingOffset,
        OffsetFailed,
        NullOffset,
        WallBoundJoinFailed,
        WallBoundCloseFailed,
        InvertedOffset,
        OffsetBoundFailed,
    }
    public enum CurveType
    {
        None,
        Line,
        PolyLine,
        PolyCurve,
        NurbsCurve,
        Degree2Curve,
    }

    public enum SolutionAccessFlag
    {
        NewSolution,
        MouseUIComplete,
        LabelChanged,
        UndoRedo,
        ObjectAdded,
        ObjectRemoved,
        ObjectAddOrRemove,
    }

    public enum UIMode
    {
        None,
        ScrollBar,
        CollapseExpand,
        ToggleLayer,
        AllButton,
        NoneButton,
        RefreshButton,
    }
}
