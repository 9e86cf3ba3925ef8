/*
 * Tests the single shared LiveMgr through its public calls, with a recording channel standing in
 * for a real source. Chats, gifts and connect or disconnect triggers are queued by their calls and
 * reach subscribers only when Tick runs. Init ends the current channel before starting the new
 * one, and Terminate ends it too. Each test removes the handlers it added so that later tests see
 * none.
 */
using System;
using System.Collections.Generic;
using Cyrivan.Live;
using Newtonsoft.Json;
using Xunit;

// LiveMgr is one per process: its tests stay in this class so that they never run at once.
public class LiveMgrTests
{
	/// <summary>
	/// Records each Init and Terminate call so tests can check when LiveMgr starts and ends it.
	/// </summary>
	class Channel : IChannel
	{
		public List<string> calls = new List<string>();

		public LiveUserShowMode LiveUserShowerMode { get => LiveUserShowMode.Icon; }
		public string GetName() { return "test"; }
		public void Init() { calls.Add("Init"); }
		public void Terminate() { calls.Add("Terminate"); }
	}

	/// <summary>
	/// Every test uses this same instance, so leftover handlers or channels would reach other
	/// tests.
	/// </summary>
	LiveMgr mgr = LiveMgr.Instance;

	[Fact]
	public void InitEndsTheCurrentChannelAndStartsTheNew()
	{
		Channel a = new Channel(), b = new Channel();
		Handle ha = mgr.Register(a), hb = mgr.Register(b);
		Assert.True(mgr.Init(ha));
		Assert.True(mgr.Init(hb));
		// The Terminate was recorded when hb was started, before Terminate on the manager.
		Assert.Equal(new[] { "Init", "Terminate" }, a.calls);
		Assert.Same(hb, mgr.CurrentHandle);
		mgr.Terminate();
		Assert.Equal(new[] { "Init", "Terminate" }, b.calls);
		Assert.Null(mgr.CurrentHandle);
		// Both null and a Handle that Register never returned are refused.
		Assert.False(mgr.Init(null));
		Assert.False(mgr.Init(new Handle()));
	}

	[Fact]
	public void ChatsArriveOnceInOrderAndOnePushedByAHandlerOnTheNextTick()
	{
		var got = new List<string>();
		Action<Chat> handler = chat =>
		{
			got.Add(chat.content);
			if (chat.content == "!hi")
			{
				// Queued while Tick is raising events, so the first Tick doesn't deliver it; two
				// further ticks check it arrives exactly once.
				mgr.ChatMessage(new Chat { content = "hello back" });
			}
		};
		mgr.ChatEvent += handler;
		try
		{
			foreach (var content in new[] { "a", "!hi", "b" })
			{
				mgr.ChatMessage(new Chat { content = content });
			}
			mgr.Tick();
			Assert.Equal(new[] { "a", "!hi", "b" }, got);
			mgr.Tick();
			mgr.Tick();
			Assert.Equal(new[] { "a", "!hi", "b", "hello back" }, got);
		}
		finally
		{
			mgr.ChatEvent -= handler;
		}
	}

	[Fact]
	public void GiftsArriveOnceInOrder()
	{
		var got = new List<string>();
		Action<Gift> handler = gift => got.Add(gift.giftName);
		mgr.GiftEvent += handler;
		mgr.GiftMessage(new Gift { giftName = "rose" });
		mgr.GiftMessage(new Gift { giftName = "car" });
		mgr.Tick();
		mgr.Tick();
		mgr.GiftEvent -= handler;
		Assert.Equal(new[] { "rose", "car" }, got);
	}

	[Fact]
	public void TriggersRaiseOnceAndThosePendingAtInitAreDropped()
	{
		var got = new List<string>();
		Action connected = () => got.Add("connected"), disconnected = () => got.Add("disconnected");
		mgr.ConnectedEvent += connected;
		mgr.DisconnectedEvent += disconnected;
		mgr.TriggerDisconnect();
		mgr.TriggerConnect();
		mgr.Tick();
		// The second Tick checks that each trigger is raised only once.
		mgr.Tick();
		mgr.TriggerConnect();
		mgr.TriggerDisconnect();
		// Init drops the connect and disconnect queued just before, so the next Tick adds nothing.
		mgr.Init(mgr.Register(new Channel()));
		mgr.Tick();
		mgr.Terminate();
		mgr.ConnectedEvent -= connected;
		mgr.DisconnectedEvent -= disconnected;
		Assert.Equal(new[] { "disconnected", "connected" }, got);
	}

	[Fact]
	public void RankItemReadsFromJson()
	{
		// The id field is in the JSON but isn't checked.
		var item = JsonConvert.DeserializeObject<RankItem>("{\"id\":7,\"name\":\"ann\",\"icon\":\"a.png\",\"value\":2.5}");
		Assert.Equal(("ann", "a.png", 2.5f), (item.Name, item.Icon, item.Value));
	}
}
