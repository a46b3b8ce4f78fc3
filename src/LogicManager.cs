/*
 * Collects logic messages on one shared stack and delivers them to their target structures in a
 * single pass. Init must run before Push, and Push only queues a message; nothing reaches a target
 * until ProcessStack drains the stack.
 */
using System.Collections.Generic;

public struct LogicMessage
{
    public readonly LogicStructure target;
    public readonly LogicMessageType messageType;
    public readonly float value;

    public LogicMessage(LogicStructure target, LogicMessageType messageType, float value)
    {
        this.target = target;
        this.messageType = messageType;
        this.value = value;
    }
}

public static class LogicManager
{
    static Stack<LogicMessage> messageStack;

    public static void Init()
    {
        messageStack = new Stack<LogicMessage>();
    }

    public static void Push(LogicMessage m)
    {
        messageStack.Push(m);
    }

    public static void Clear()
    {
        messageStack.Clear();
    }

    public static void ProcessStack()
    {
        int cycleDepth = 0;
        while (messageStack.Count > 0)
        {
            // Popping takes the newest message first, so messages pushed by a ReceiveMessage call
            // are handled before older pending ones.
            LogicMessage message = messageStack.Pop();
            if (message.target != null && !message.target.isBeingRemoved)
            {
                message.target.ReceiveMessage(message.messageType, message.value);
                cycleDepth++;
                // Only delivered messages count toward cycleDepth. Once more than 1000 are pending
                // or delivered in one pass, all remaining messages are dropped, which ends chains
                // of structures that keep messaging each other.
                if (messageStack.Count > 1000 || cycleDepth > 1000)
                {
                    Menu.ShowTimedMessage("Stack Overflow");
                    messageStack.Clear();
                    break;
                }
            }
        }
    }
}
