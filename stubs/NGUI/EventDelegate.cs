// Stand-in for NGUI's EventDelegate: a callback kept in a list, executed in order, one-shot ones dropped after.
using System.Collections.Generic;

/// <summary>
/// A null list throws in this stub's Execute, unlike NGUI, whose Execute does nothing for a null
/// list.
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    public Callback callback;
    public bool oneShot;

    public EventDelegate(Callback call) { callback = call; }

    public static EventDelegate Set(List<EventDelegate> list, Callback call)
    {
        list.Clear();
        var del = new EventDelegate(call);
        list.Add(del);
        return del;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback call, bool oneShot)
    {
        var del = list.Find(d => d.callback == call);
        if (del == null) list.Add(del = new EventDelegate(call));
        del.oneShot = oneShot;
        return del;
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        return list != null && list.Exists(d => d.callback != null);
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (var del in list.ToArray())
        {
            if (del.callback != null) del.callback();
            if (del.oneShot) list.Remove(del);
        }
    }
}
