using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security;
using IXSALIA.xmpp.ext;
using System.Collections.ObjectModel;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.model;
using System.Windows;
using IXSALIA.queue;

namespace IXSALIA
{
	public class Roster : INotifyPropertyChanged
	{
		/// <summary>
		/// Devices whose Group equals this exact name are also put into Agents by update.
		/// </summary>
		public static String AGENT_GROUP = "内部客服组";

		public ICollection<Device> Agents = new ObservableCollection<Device>();

		/// <summary>
		/// Roster members. Only devices in this list count towards TotalDevice.
		/// </summary>
		public ICollection<Device> Devices = new DeviceCollection();
		/// <summary>
		/// Devices created by findOrCreateDevice that are not yet in the roster. They are not
		/// counted in the totals until update moves them into Devices.
		/// </summary>
		public ICollection<Device> Anonymous = new ObservableCollection<Device>();
		/// <summary>
		/// Index 0 is the all-devices summary that init adds. The TotalDevice and TotalOnline
		/// setters write to First(), so that entry must stay first.
		/// </summary>
		public ICollection<GroupDescription> Groups = new ObservableCollection<GroupDescription>();
		public ICollection<Shortcut> Shortcuts = new ObservableCollection<Shortcut>();
		private int totalDevice;
		private int totalOnline;
		public Roster()
		{
			this.init();
		}

		private void init()
		{
			Groups.Add(new GroupDescription { Name = "按分组...", Total = 0 });
		}

		public int TotalDevice
		{
			get { return totalDevice; }
			// Increments such as TotalDevice++ go through this setter, so the summary group stays
			// in step with the total.
			set
			{
				totalDevice = value;
				Groups.First().Total = value;
				OnPropertyChanged(new PropertyChangedEventArgs("TotalDevice"));
			}
		}

		public int TotalOnline
		{
			get { return totalOnline; }
			set
			{
				totalOnline = value;
				Groups.First().OnlineCount = value;
				OnPropertyChanged(new PropertyChangedEventArgs("TotalOnline"));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

		/// <summary>
		/// Merges a roster item. BeginInvoke queues the work, so the call returns before the lists
		/// change. Example: a new device in group "A" with TotalDevice at 5 raises TotalDevice to
		/// 6, joins Devices, and then bumps A's Total or creates group A.
		/// </summary>
		public void update(Device device)
		{
			App.Instance.Dispatcher.BeginInvoke(new Action(
				() =>
				{
					// TotalDevice counts a device when it joins the list; a group's Total, when the device joins the group.
					bool counted = !this.Devices.Contains(device)&&!this.Anonymous.Contains(device);
					if (counted)
					{
						App.Roster.TotalDevice++;
						lock (Devices)
						{
							this.Devices.Add(device);
						}
						if (Roster.AGENT_GROUP.Equals(device.Group))
							App.Roster.Agents.Add(device);
					}
					else
					{
						// A known device is updated in place, looked up by ID in Devices first and
						// then in Anonymous.
						Device current = this.findDevice(device.ID);
						bool isAnonymousDevice = false;
						if (current == null)
						{
							current = this.findAnonymous(device.ID);
							isAnonymousDevice = true;
						}
						if (current != null)
						{
							current.Name = device.Name;
							current.ExpireDate = device.ExpireDate;
							current.F1 = device.F1;
							current.F2 = device.F2;
							current.F3 = device.F3;

							current.IP = device.IP;



							// An empty AppType in the incoming item never clears a stored one.
							if (!String.IsNullOrEmpty(device.AppType) && !device.AppType.Equals(current.AppType))
							{
								current.AppType = device.AppType;
							}


							if (!current.Group.Equals(device.Group)) // 如果分组发生变化
							{
								counted = true;
								// leaveGroup reads current.Group, so it must run before the
								// reassignment below. Otherwise the old group would keep its Total
								// and online count.
								leaveGroup(current);
								current.Group = device.Group;


								foreach (GroupDescription gr in App.Roster.Groups)
								{
									// Only groups that already exist gain the online count here. A
									// group created further down computes its OnlineCount from
									// Devices instead.
									if (gr.Name.Equals(device.Group) && current.IsOnline)
									{
										gr.OnlineCount++;
									}
								}

								if (Roster.AGENT_GROUP.Equals(device.Group) && !App.Roster.Agents.Contains(current))
									App.Roster.Agents.Add(current);
							}

							// Promotes an anonymous device into the roster. It is counted in
							// TotalDevice and its group Total for the first time.
							if (isAnonymousDevice)
							{
								counted = true;
								App.Roster.TotalDevice++;
								this.Devices.Add(current);
								this.Anonymous.Remove(current);
							}
						}
					}

					// Devices with an empty group name are counted only in the summary group.
					if (counted && !String.IsNullOrEmpty(device.Group))
					{
						bool existGroup = false;
						foreach (GroupDescription group in Groups)
						{
							if (group.Name == device.Group)
							{
								group.Total += 1;
								existGroup = true;
								break;
							}
						}
						if (existGroup == false)
						{
							GroupDescription group = new GroupDescription();
							group.Name = device.Group;
							group.Total += 1;
							// Counts online members already in Devices, including a device just
							// added above, so a new group starts with the right OnlineCount.
							group.OnlineCount = Devices.Count(d => d.IsOnline && device.Group.Equals(d.Group));
							Groups.Add(group);
						}
					}
				}));

		}

		/// <summary>
		/// Only roster devices are removed; Anonymous is never searched. Totals and group counters
		/// drop to match the removed device, including its online state.
		/// </summary>
		public void remove(Device device)
		{

			App.Instance.Dispatcher.BeginInvoke(new Action(
				() =>
				{
					Device current = this.findDevice(device.ID);
					if (current != null)
					{

						this.Devices.Remove(current);
						App.Roster.TotalDevice--;
						if (current.IsOnline)
							App.Roster.TotalOnline--;
						leaveGroup(current);
					}
				}));

		}

		/// <summary>
		/// Decrements every group whose name matches the device's current Group. An online device
		/// also lowers that group's OnlineCount.
		/// </summary>
		private void leaveGroup(Device current)
		{
			foreach (GroupDescription gr in Groups)
			{
				if (gr.Name.Equals(current.Group))
				{
					gr.Total--;
					if (current.IsOnline)
						gr.OnlineCount--;
				}
			}
		}

		/// <summary>
		/// Subscribe and unsubscribe requests are answered at once with the matching confirmation.
		/// Subscribed and probe presences are dropped before any roster work is queued.
		/// </summary>
		public void updatePresence(Presence presence)
		{
			if (presence.getFrom() == null)
				return;

			if (presence.getType().Equals(Presence.Type.subscribe))
			{
				Presence p = new Presence(Presence.Type.subscribed);
				p.setTo(presence.getFrom());
				AgentService.sendPacket(p);
				return;
			}
			if (presence.getType().Equals(Presence.Type.unsubscribe))
			{
				Presence p = new Presence(Presence.Type.unsubscribed);
				p.setTo(presence.getFrom());
				AgentService.sendPacket(p);
				return;
			}

			if (presence.getType().Equals(Presence.Type.subscribed))
				return;

			if (presence.getType().Equals(Presence.Type.probe))
				return;


			App.Instance.Dispatcher.BeginInvoke(new Action(
				() =>
				{
					Device existing = findDevice(presence.getFrom());
					// An unknown sender that is not available is ignored. An available one is
					// added to Devices without being counted in TotalDevice.
					if (existing == null)
					{
						if (!presence.isAvailable() && !presence.getType().Equals(Presence.Type.subscribed) && !presence.getType().Equals(Presence.Type.probe))
						{
							return;
						}
						if (presence.getType().Equals(Presence.Type.probe))
						{

							existing = findOrCreateDevice(presence.getFrom(), presence.Name, "");
						}
						else
						{
							existing = new Device();
							existing.JID = presence.getFrom();
							lock (Devices)
							{
								this.Devices.Add(existing);
							}
						}
					}
					else
					{
						existing.JID = presence.getFrom();
					}
					// Counters move only on a change between the "offline" and "online" strings.
					// For example, "offline" plus an available presence raises TotalOnline and the
					// group's OnlineCount by one. A Status that is neither string only gets
					// overwritten.
					if ("offline".Equals(existing.Status) && presence.isAvailable())
					{
						App.Roster.TotalOnline++;
						foreach (GroupDescription gr in App.Roster.Groups)
						{
							if (gr.Name.Equals(existing.Group))
							{
								gr.OnlineCount++;
							}
						}
					}
					else if ("online".Equals(existing.Status) && !presence.isAvailable())
					{
						App.Roster.TotalOnline--;
						foreach (GroupDescription gr in App.Roster.Groups)
						{
							if (gr.Name.Equals(existing.Group))
							{
								gr.OnlineCount--;
							}
						}
					}

					existing.Status = presence.isAvailable() ? "online" : "offline";
					existing.IP = presence.IP;
					existing.Version = presence.AppVersion;
					existing.LocalIP = presence.LocalIp;
					existing.LocalMac = presence.LocalMac;

					if (!String.IsNullOrEmpty(presence.AppType) && !presence.AppType.Equals(existing.AppType))
					{
						existing.AppType = presence.AppType;
					}
				}));

		}

		/// <summary>
		/// The lookup runs on the calling thread, and only the assignment is marshalled,
		/// synchronously. Senders not in Devices are ignored.
		/// </summary>
		public void updateSystemInfo(string from, IXSALIA.device.SystemInfo sysinfo)
		{
			if (from == null)
			{
				return;
			}
			Device existing = findDevice(from);
			if (existing != null)
			{
				App.Instance.Dispatcher.Invoke(new Action(
					() =>
					{
						existing.Sysinfo = sysinfo;
					}));


			}
		}

		/// <summary>
		/// Set from system-type messages. The PropertyChanged event lets bound UI pick up the new
		/// notice.
		/// </summary>
		private Notify adNotify;
		public Notify ADNotify
		{
			get { return adNotify; }
			set
			{
				adNotify = value;
				OnPropertyChanged(new PropertyChangedEventArgs("ADNotify"));
			}
		}
		/// <summary>
		/// Runs synchronously on the dispatcher. Chat and screenshot bodies are checked first for
		/// the relay marker, then for a chat command, and otherwise go to the sender's session.
		/// Headline messages open a popup, and system messages replace ADNotify.
		/// </summary>
		public void processMessage(IXSALIA.xmpp.Message message, bool autoOpen = false)
		{
			App.Instance.Dispatcher.Invoke(new Action(
				() =>
				{
					if (message.getType() == IXSALIA.xmpp.Message.Type.chat || message.getType() == IXSALIA.xmpp.Message.Type.screenshot)
					{
						string text = message.getBody();
						if (text.Contains("将xtscmd://|sdconfirm|") && text.Split('|').Length > 3)
						{

							this.processRelay(message);
							return;
						}
						Device device;
						if (text.Contains("xtscmd://|chat|") && text.Split('|').Length > 4)
						{
							string[] token = text.Split('|');
							string jid = token[2];
							string name = token[3];

							device = findOrCreateDevice(jid, name);
							App.Instance.xMainWindow.openSession(device, autoOpen);
							App.Instance.xMainWindow.getSessionWind(device).ShowMessageCallBack(toID(jid), "", text.Substring(0, text.IndexOf("xtscmd")) + name + token[4], Msg.Type.chat);
							return;
						}

						device = findOrCreateDevice(message.getFrom());
						if ("xtweb".Equals(device.AppType))
						{
							device.Status = "online";
						}
						App.Instance.xMainWindow.openSession(device, autoOpen);
						App.Instance.xMainWindow.getSessionWind(device).MessageCallBack(message);
						return;
					}
					if (message.getType() == IXSALIA.xmpp.Message.Type.headline)
					{
						NotifyWindow notify = new NotifyWindow(new Notify { Body = message.getBody(), Link = message.getSubject() });
						notify.Show();
						return;
					}

					if (message.getType() == IXSALIA.xmpp.Message.Type.system)
					{
						ADNotify = new Notify { Link = message.getSubject(), Body = message.getBody() };
					}

				}));

		}

		/// <summary>
		/// Looks in Devices, then Anonymous, and does nothing when no device or open session
		/// exists. Mobile devices get a modal box that closes the session on OK. Other devices get
		/// a system line appended to the session.
		/// </summary>
		public void terminateChat(string jid)
		{
			App.Instance.Dispatcher.BeginInvoke(new Action(
				() =>
				{
					Device device = App.Roster.findDevice(jid);
					if (device == null)
					{
						device = App.Roster.findAnonymous(jid);
					}
					if (device == null)
						return;
					SessionControl session = App.Instance.xMainWindow.getSessionWind(device);
					if (session == null)
						return;
					if (device.IsMobile)
					{
						if (MessageBox.Show("对方已终止当前服务会话") == MessageBoxResult.OK)
						{
							session.CloseSession();
						}
					}
					else
					{
						session.ShowMessageCallBack(toID(jid), "", "系统提示：对方已关闭会话窗口。", Msg.Type.chat);
					}
				}));

		}

		/// <summary>
		/// The text of token[0] before the marker is taken as the relaying agent's name, and
		/// token[2] and token[3] are the relayed user's JID and name. Accepting replies to the
		/// relaying agent and sends the user a chat command naming that agent, which processMessage
		/// renders on the user's side. It then opens the session. Declining only replies.
		/// </summary>
		private void processRelay(IXSALIA.xmpp.Message message)
		{
			string[] token = message.getBody().Split('|');
			string userJid = token[2];
			string userName = token[3];

			string toJid = message.getFrom();
			string toName = token[0].Substring(0, token[0].IndexOf("将xtscmd"));
			NotifyWindow confirm = new NotifyWindow(new Notify
			{
				Body = toName + "转接一个用户给您",
				Link = message.getSubject(),
				OkText = "接入",
				CancelText = "取消",
				OkCallback = () =>
				{
					IXSALIA.xmpp.Message reply = new IXSALIA.xmpp.Message(toJid, IXSALIA.xmpp.Message.Type.chat);
					StringBuilder body = new StringBuilder();
					body.Append(App.User.Name);
					body.Append("已经接受对");
					body.Append("xtscmd://|chat|").Append(userJid).Append("|").Append(userName).Append("|");
					body.Append("的服务转接请求。");
					reply.setBody(body.ToString());
					AgentService.sendPacket(reply);


					IXSALIA.xmpp.Message inform = new IXSALIA.xmpp.Message(userJid, IXSALIA.xmpp.Message.Type.chat);
					// The same builder is reused for the second body, so it must be cleared first.
					body.Clear();
					body.Append("您好，");
					body.Append("xtscmd://|chat|").Append(toJid).Append("|").Append(toName).Append("|");
					body.Append("已将您的客服请求转接给我，我将继续为您提供服务。");
					inform.setBody(body.ToString());
					AgentService.sendPacket(inform);


					Device device = findOrCreateDevice(userJid, userName);

					App.Instance.xMainWindow.openSession(device);
					App.Instance.xMainWindow.getSessionWind(device).ShowMessageCallBack(toID(userJid), "", "系统已为您接入该用户。", Msg.Type.chat);
				},
				CancelCallback = () =>
				{

					IXSALIA.xmpp.Message reply = new IXSALIA.xmpp.Message(toJid, IXSALIA.xmpp.Message.Type.chat);
					StringBuilder body = new StringBuilder();
					body.Append(App.User.Name);
					body.Append("拒绝接受对");
					body.Append("xtscmd://|chat|").Append(userJid).Append("|").Append(userName).Append("|");
					body.Append("的服务转接请求。");
					reply.setBody(body.ToString());
					AgentService.sendPacket(reply);
				}
			});
			confirm.Show();
		}

		/// <summary>
		/// A device outside Devices, such as a newly created anonymous one, is marked online before
		/// its session opens.
		/// </summary>
		public void openChatWindow(String jid, string name, bool autoOpen = true, string defaultPath = null)
		{
			Device device = findOrCreateDevice(jid, name);
			if (!Devices.Contains(device))
			{
				device.Status = "online";
			}
			App.Instance.xMainWindow.openSession(device, autoOpen, defaultPath);
		}

		public void openChatWindowByIp(string ip, string appType)
		{
			if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(appType))
				return;
			string[] ips = ip.Split('.');
			if (ips.Length != 4)
				return;
			string name = appType.ToUpper() + ips[3];
			string jid = StringUtils.toJID(string.Join("", ips), null);

			Device device = findOrCreateDevice(jid, ip);
			device.Name = name;
			device.IP = ip;
			device.AppType = appType;

			App.Instance.xMainWindow.openSession(device);
		}

		/// <summary>
		/// Sends a roster set that keeps the device's group. The local Device is not changed here.
		/// </summary>
		public void rename(Device device, String newName)
		{
			IXSALIA.xmpp.RosterPacket roster = new IXSALIA.xmpp.RosterPacket();
			roster.setType(IQ.Type.SET);
			IXSALIA.xmpp.RosterPacket.Item item = new IXSALIA.xmpp.RosterPacket.Item(toJID(device.ID), newName);
			item.addGroupName(device.Group);
			roster.addRosterItem(item);
			AgentService.sendPacket(roster);
		}

		public void add(String id)
		{
			UserIQ roster = new UserIQ();
			roster.setType(IQ.Type.SET);

			// SecurityElement.Escape keeps quotes and angle brackets in the id from breaking the
			// attribute.
			roster.ExtensionsXML = "<item act=\"add\" uid=\"" + SecurityElement.Escape(id) + "\" />";
			AgentService.sendPacket(roster);
		}

		/// <summary>
		/// VIP users need the USER_DELETE permission and send a remove request. Other users send an
		/// unsubscribe presence. Neither path touches the local lists.
		/// </summary>
		public void delete(Device device)
		{
			if (App.User.VIP)
			{
				if (XTGlobals.Permission.has(Permission.USER_DELETE))
				{
					UserIQ request = new UserIQ();
					request.setType(IQ.Type.SET);
					request.ExtensionsXML = "<item act=\"remove\" uid=\"" + SecurityElement.Escape(device.ID) + "\" />";

					AgentService.sendPacket(request);
				}
				else
				{
					MessageBox.Show("您没有删除权限，请向高级管理员索取。", "系统提示");
				}
			}
			else
			{
				Presence presence = new Presence(Presence.Type.unsubscribe);
				presence.setTo(device.JID);
				AgentService.sendPacket(presence);
			}

		}

		/// <summary>
		/// Sends the request asynchronously with a timeout of 10, in IQTaskListener's units. The
		/// reply is cast to UserPropIQ, and only the "remark" property is copied, on the UI thread.
		/// On timeout only a console line is written.
		/// </summary>
		public void LoadDeviceProp(Device device)
		{
			IXSALIA.xmpp.IQTaskListener task = new IXSALIA.xmpp.IQTaskListener
			{
				Callback = new IQCallBack(
				(IQ iqResult) =>
				{
					UserPropIQ iq = (UserPropIQ)iqResult;
					App.Instance.Dispatcher.Invoke(new Action(() =>
					{
						foreach (KeyValuePair<string, string> prop in iq.Properties)
						{
							if (prop.Key.Equals("remark"))
								device.Remark = prop.Value;
						}
					}));
				}
				)
			};
			task.Timeout = new IQTimeout(
				() =>
				{
					System.Console.WriteLine("load user props timeout!");
				}
				);

			UserPropIQ request = new UserPropIQ();
			request.UID = device.ID;
			task.send(request, 10, false);
		}

		/// <summary>
		/// The local Device.Remark is not updated by this call.
		/// </summary>
		public void RemarkDevice(Device device, String remark)
		{
			UserPropIQ iq = new UserPropIQ();
			iq.setType(IQ.Type.SET);
			iq.UID = device.ID;
			iq.Remark = remark;
			AgentService.sendPacket(iq);

		}

		/// <summary>
		/// Acknowledges the item and drops it from App.Queue before opening the session. The device
		/// may be created in Anonymous with the queue item's group. A non-empty Description is
		/// shown as the first session line.
		/// </summary>
		public void ackQueue(QueueItem item, bool autoOpen = true)
		{
			if (item == null)
				return;
			AgentService.Instance.sendQueueAck(item);
			App.Queue.Remove(item);
			Device device = findOrCreateDevice(item.JID, item.Name, item.Group);
			App.Instance.xMainWindow.openSession(device, autoOpen);
			if (!String.IsNullOrEmpty(item.Description))
				App.Instance.xMainWindow.getSessionWind(device).ShowMessageCallBack(toID(item.JID), "", item.Description, Msg.Type.chat);
		}

		/// <summary>
		/// Example: "u1@host" gives "u1", and null gives "". A non-null JID is expected to contain
		/// '@'.
		/// </summary>
		public String toID(String jid)
		{
			string id = "";
			if (jid != null)
			{
				id = jid.Substring(0, jid.IndexOf("@"));
			}
			return id;
		}

		/// <summary>
		/// Inverse of toID: "u1" gives "u1@" followed by XTGlobals.XMPP_DOMAIN.
		/// </summary>
		public String toJID(String id)
		{
			StringBuilder jid = new StringBuilder();
			jid.Append(id);
			jid.Append("@");
			jid.Append(XTGlobals.XMPP_DOMAIN);
			return jid.ToString();
		}

		/// <summary>
		/// Accepts either a bare ID or a JID. Everything from the first '@' is cut when '@' is past
		/// index 0, so "u1@host/res" is matched as "u1". The first device with an equal ID wins.
		/// </summary>
		public Device findDevice(String id)
		{
			int endIndex = id.IndexOf("@");
			if (endIndex > 0)
			{
				id = id.Substring(0, endIndex);
			}
			return (from aDevice in (Devices) where aDevice.ID.Equals(id) select aDevice).FirstOrDefault();
		}

		public Device findAnonymous(string id)
		{

			int endIndex = id.IndexOf("@");
			if (endIndex > 0)
			{
				id = id.Substring(0, endIndex);
			}
			return (from aDevice in (Anonymous) where aDevice.ID.Equals(id) select aDevice).FirstOrDefault();
		}

		/// <summary>
		/// Searches Devices, then Anonymous. A device that is not found is created in Anonymous and
		/// is not counted in any total until update promotes it.
		/// </summary>
		public Device findOrCreateDevice(String jid, String name = "", String group = "")
		{
			Device device = App.Roster.findDevice(jid);
			if (device == null)
			{
				device = App.Roster.findAnonymous(jid);
			}
			if (device == null)
			{
				device = new Device { Name = name, Group = group, JID = jid };
				App.Roster.Anonymous.Add(device);
			}
			return device;
		}

		public String getKey(Device device)
		{
			return device.Key;
		}

		/// <summary>
		/// Queued on the dispatcher, so the window opens after the call returns.
		/// </summary>
		public void MobileAuth(Device device)
		{

			App.Instance.Dispatcher.BeginInvoke(new Action(
				() =>
				{
					AuthMbWindow window = new AuthMbWindow(device.ID);
					window.xShow();

				}));

		}



	}
}
