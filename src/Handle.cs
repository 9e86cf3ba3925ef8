/*
 * LiveMgr is a single shared instance, created on first access. It holds registered channels and
 * keeps one active at a time. It also buffers chats and gifts, which may be pushed in from other
 * threads. Register wraps a channel in an opaque Handle, and Init stops the current channel before
 * starting the one behind the handle. The owner calls Tick repeatedly; it drains the buffers under
 * their locks and raises the chat, gift, disconnect and connect events on the calling thread.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyrivan.Live
{
	/// <summary>
	/// Carries no data: Init accepts only handles returned by Register, because any other Handle
	/// fails the cast to Item and Init returns false.
	/// </summary>
	public class Handle
	{
	}

	public class RankItem
	{
		public const int maxRanknumber = 10000;

		[JsonProperty] internal long id;
		[JsonProperty] internal string name;
		[JsonProperty] internal string icon;
		[JsonProperty] internal float value;

		public string Name { get => name; }
		public string Icon { get => icon; }
		public float Value { get => value; }
	}

    public class Gift
    {
        public string senderName;
        public string senderId;
        public string senderIcon;

        public string giftName;
        public string giftIcon;
        public int giftValue;
        public long giftid;
        public int count;
    }

	public class Chat
	{
		public string senderId;
		public string senderFace;
		public string senderName;
		public string content;
		public float price;
		public string textColorHex;
	}

	public enum LiveUserShowMode
	{
		Icon,
		NameText,
	}

	public interface IChannel
	{
		LiveUserShowMode LiveUserShowerMode { get; }
		string GetName();
		void Init();
		void Terminate();
	}

	public class LiveMgr
	{
		static LiveMgr instance;

		public static LiveMgr Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LiveMgr();
				}
				return instance;
			}
		}

		class Item : Handle
		{
			public IChannel channel;
		}

		List<Item> channels = new List<Item>(2);

		List<Chat> chats = new List<Chat>(10);
		List<Gift> gifts = new List<Gift>(10);

		bool triggerDisconnect;
		bool triggerConnect;

		public event Action<Chat> ChatEvent;
		public event Action<Gift> GiftEvent;
		public event Action DisconnectedEvent;
		public event Action ConnectedEvent;

		private LiveMgr() { }

		public Handle Register(IChannel channel)
		{
			Item item = new Item
			{
				channel = channel
			};

			channels.Add(item);

			return item;
		}

		public Handle CurrentHandle { get; private set; }

		public bool Init(Handle handle)
		{
			// Terminate runs first, so the previous channel is stopped even when the new handle is
			// rejected and false is returned.
			Terminate();

			var item = handle as Item;

			if (item != null)
			{
				item.channel.Init();
				CurrentHandle = handle;

				// Clearing both flags drops any connect or disconnect triggered before this
				// channel started.
				triggerDisconnect = false;
				triggerConnect = false;

				return true;
			}

			return false;
		}

		public void Terminate()
		{
			
			var item = CurrentHandle as Item;
			if (item != null)
			{
				item.channel.Terminate();
			}

			CurrentHandle = null;
		}

		/// <summary>
		/// Only queues the chat; listeners receive it on the next Tick, which may run on a
		/// different thread.
		/// </summary>
		public void ChatMessage(Chat chat)
		{
			lock (chats)
			{
				chats.Add(chat);
			}
		}

		public void GiftMessage(Gift gift)
		{
			lock (gifts)
			{
				gifts.Add(gift);
			}
		}

		public void TriggerDisconnect()
		{
			this.triggerDisconnect = true;
		}

		public void TriggerConnect()
		{
			this.triggerConnect = true;
		}

		public void Tick()
		{
			Chat[] chatBatch;
			lock (chats)
			{
				// Copying and clearing inside the lock keeps the lock short and lets handlers
				// queue new chats without altering what is being iterated; those wait for the next
				// tick.
				chatBatch = chats.ToArray();
				chats.Clear();
			}
			foreach (var chat in chatBatch)
			{
				ChatEvent?.Invoke(chat);
			}

			Gift[] giftBatch;
			lock (gifts)
			{
				giftBatch = gifts.ToArray();
				gifts.Clear();
			}
			foreach (var gift in giftBatch)
			{
				GiftEvent?.Invoke(gift);
			}

			// The flags are plain bools without a lock, reset before raising so that a trigger set
			// meanwhile waits for the next tick. Disconnect is raised before connect within one tick.
			if (triggerDisconnect)
			{
				triggerDisconnect = false;
				DisconnectedEvent?.Invoke();
			}

			if (triggerConnect)
			{
				triggerConnect = false;
				ConnectedEvent?.Invoke();
			}
		}
	}
}
