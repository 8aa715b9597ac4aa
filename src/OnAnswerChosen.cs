/*
 * Announces a chosen answer to subscribers, carrying that Answer object.
 */
using Dorradex.Managers;

public class OnAnswerChosen : Event
{
    public Answer Answer;

    public OnAnswerChosen(Answer answer)
    {
        Answer = answer;
    }
}
