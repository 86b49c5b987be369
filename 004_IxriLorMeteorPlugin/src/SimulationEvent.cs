/*
 * Defines the screens a session can move through, from registration to post-session, and the four
 * kinds of simulation event that can be logged.
 */
namespace IxriLor.MeteorPlugin
{
    // Declaration of enumerations.
    public enum SimViews
    {
        None,
        Registration,
        SelectCaptureNode,
        Connected,
        Recording,
        StartSession,
        LiveSession,
        PostSession,
        OtherSession,
    }

    public enum SimulationEventType
    {
        Event,
        Drug,
        Comment,
        InstructorFeedback
    }
}
