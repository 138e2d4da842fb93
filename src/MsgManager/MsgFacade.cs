/*
 * Static message bus. Mediators register under their hash code, and each sendMsg hands the message
 * to every registered mediator, whose handleMsg decides whether to act. Registering the same
 * object twice keeps one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

	/// <summary>
	/// Facade ：消息管理的核心类，负责管理消息和中介，使用时，关键是对这个类的扩充和理解
	/// </summary>
	public partial class MsgFacade
	{
	    /// <summary>
	    /// 中介注册表
	    /// </summary>		
		private static IDictionary<int, MsgMediator> registry = new Dictionary<int, MsgMediator>();

		/// <summary>
		/// 注册中介,参数是个中介接口
		/// </summary>
		public static void registorMediator(MsgMediator mediator)
		{
			registry[mediator.GetHashCode()] = mediator;
		}

		/// <summary>
		/// 删除中介
		/// </summary>
		public static void removeMediator(MsgMediator mediator)
		{
			registry.Remove(mediator.GetHashCode());
		}

        /// <summary>
        /// 发送消息-分发消息
        /// </summary>	useful message process for different role
        public static void sendMsg(MsgType msgId, object msgBody, Action action)
        {
            foreach ( MsgMediator mediator in GetMediators((int)msgId))
            {
                mediator.handleMsg(msgId, msgBody, action);
            }
        }

        public static void sendMsg(MsgType msgId, object msgBody)
        {
            sendMsg(msgId, msgBody, null);
        }

        public static void sendMsg(MsgType msgId)
        {
            sendMsg(msgId, null, null);
        }

        public static void sendMsg(MsgType msgId, object msgBody, Action action, string name)
        {
            foreach (MsgMediator mediator in GetMediators((int)msgId))
            {
                // Stops at the first mediator whose name matches exactly.
                if (mediator.name.CompareTo(name) == 0)
                {
                    mediator.handleMsg(msgId, msgBody, action);
                    return;
                }
            }
        }

		/// <summary>
		/// Returns a copy of all mediators, whatever msgId is, so a handler may unregister itself
		/// during dispatch, as GameUI does, without breaking the loop.
		/// </summary>
		public static MsgMediator[] GetMediators(int msgId)
		{
			List<MsgMediator> mediators = new List<MsgMediator>();
	
			foreach(KeyValuePair<int,MsgMediator> pair in registry)
				mediators.Add(pair.Value);
			return mediators.ToArray();
		}
		
	}
