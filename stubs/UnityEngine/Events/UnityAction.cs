// Stand-in for Unity (UnityEngine.Events): the callback delegates that UnityEvents hold.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
