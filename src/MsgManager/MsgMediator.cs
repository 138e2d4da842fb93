using System;

	/// <summary>
	/// 【MsgMediator中介的接口】
	/// name 一个中介类型标志
	/// 处理消息接口 handleMsg
	/// </summary>
	public interface MsgMediator
	{
		//如何处理消息(消息,消息体,消息处理完回调)
        void handleMsg(MsgFacade.MsgType msgId, object body, Action action);

        /// <summary>
        /// Unity components satisfy this with their inherited object name.
        /// </summary>
        string name
        {
            get;
        }
	}
