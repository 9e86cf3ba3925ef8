#:project ../src/Cyrivan.Live.csproj
using System;
using System.Threading;
using Cyrivan.Live;

var live = LiveMgr.Instance;
bool running = true;
live.ConnectedEvent += () => Console.WriteLine("connected");
live.DisconnectedEvent += () => { Console.WriteLine("disconnected"); running = false; };
live.ChatEvent += chat => Console.WriteLine($"{chat.senderName}: {chat.content}");
live.GiftEvent += gift => Console.WriteLine($"{gift.senderName} sent {gift.giftName} x{gift.count}");
live.Init(live.Register(new ConsoleChannel()));
while (running)
{
	live.Tick();
	Thread.Sleep(16);
}

// A channel that reads its viewers from standard input: "gift NAME COUNT" is a gift, any other line a chat.
class ConsoleChannel : IChannel
{
	public LiveUserShowMode LiveUserShowerMode { get => LiveUserShowMode.NameText; }
	public string GetName() { return "console"; }

	public void Init()
	{
		new Thread(() =>
		{
			LiveMgr.Instance.TriggerConnect();
			Thread.Sleep(100); // a frame for the main loop to report the connection
			string? line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Split(' ');
				if (words.Length == 3 && words[0] == "gift")
				{
					LiveMgr.Instance.GiftMessage(new Gift { senderName = "viewer", giftName = words[1], count = int.Parse(words[2]) });
				}
				else
				{
					LiveMgr.Instance.ChatMessage(new Chat { senderName = "viewer", content = line });
				}
			}
			LiveMgr.Instance.TriggerDisconnect();
		}).Start();
	}

	public void Terminate() { }
}
