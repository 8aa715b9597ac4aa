using System;
using MoreMountains.Feedbacks;

/// <summary>
/// Named feedback the effect manager plays by name.
/// </summary>
[Serializable]
public class FeedbackObject
{
    public string name;
    public MMFeedbacks feedback;
}
