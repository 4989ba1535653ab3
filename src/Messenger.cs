/*
 * A global event bus keyed by name. Each name maps to one combined Action, and dispatching calls
 * its handlers in the order they were added. The map is static, so listeners outlive scenes until
 * Cleanup empties it.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 按事件名收发的全局消息
/// </summary>
public static class Messenger
{
    private static Dictionary<string, Action> m_events = new Dictionary<string, Action>();

    public static void AddListener(string eventName, Action handler)
    {
        Action current;
        m_events.TryGetValue(eventName, out current);
        // A missing name yields null, and null + handler is just the handler; adding the same
        // handler twice makes it run twice.
        m_events[eventName] = current + handler;
    }

    public static void RemoveListener(string eventName, Action handler)
    {
        Action current;
        if (m_events.TryGetValue(eventName, out current))
        {
            current -= handler;
            if (current == null)
            {
                // Removing the last handler drops the name, so dispatching it afterwards does
                // nothing.
                m_events.Remove(eventName);
            }
            else
            {
                m_events[eventName] = current;
            }
        }
    }

    public static void DispatchEvent(string eventName)
    {
        Action current;
        if (m_events.TryGetValue(eventName, out current))
        {
            current();
        }
    }

    /// <summary>
    /// 切换场景前清除所有监听
    /// </summary>
    public static void Cleanup()
    {
        m_events.Clear();
    }
}
