using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using com.cyvilix.common;
using com.cyvilix.admin.common;

namespace com.cyvilix.admin.commongui
{
	/// <summary>
	/// Sweeps the configured subnets and host names in the background and hands every host that
	/// answers a ping to the PingHandler.
	/// </summary>
	public class PingMonitor
	{
		private static Thread _sweep = null;
		private static volatile bool _stop = false;
		private static readonly object sweepLock = new object();

		public static void ping()
		{
			lock (sweepLock)
			{
				// A sweep already under way pings the list as it stood when that sweep began.
				if (_sweep != null && _sweep.IsAlive)
					return;
				_stop = false;
				_sweep = new Thread(new ThreadStart(Run));
				_sweep.Name = "cyviLix Ping Monitor";
				_sweep.IsBackground = true;
				_sweep.Start();
			}
		}

		public static void syncStop()
		{
			_stop = true;
			Thread sweep = _sweep;
			if (sweep != null)
				sweep.Join();
		}

		private static void Run()
		{
			using (Ping pinger = new Ping())
			{
				IPAndMask[] masks = XmlAdminConfig.Masks;
				for (int i = 0; masks != null && i < masks.Length && !_stop; i++)
				{
					uint mask, network;
					try
					{
						mask = ToUint(ParseMask(masks[i].mask));
						network = ToUint(IPAddress.Parse(masks[i].ip)) & mask;
					}
					catch (Exception e)
					{
						// An entry that can't be read is skipped; the others are still pinged.
						Log.Warning("Ping of " + masks[i].ip + "/" + masks[i].mask + " failed", e);
						continue;
					}
					// The network and broadcast addresses are left out.
					for (uint host = network + 1; host < (network | ~mask) && !_stop; host++)
						Answer(pinger, FromUint(host));
				}
				PingHostName[] hosts = XmlAdminConfig.Hosts;
				for (int i = 0; hosts != null && i < hosts.Length && !_stop; i++)
				{
					RemoteEndPoint host = (RemoteEndPoint)hosts[i].ip;
					if (host.Resolved)
						Answer(pinger, host.IPAddress);
				}
			}
		}

		private static void Answer(Ping pinger, IPAddress address)
		{
			try
			{
				if (pinger.Send(address, 1000).Status == IPStatus.Success)
					PingHandler.GetInstance().AddIPAddress(address);
			}
			catch (Exception e)
			{
				Log.Warning("Ping of " + address + " failed", e);
			}
		}

		/// <summary>
		/// The mask is either dotted ("255.255.255.252") or a prefix length ("30").
		/// </summary>
		private static IPAddress ParseMask(string mask)
		{
			if (mask.IndexOf('.') >= 0)
				return IPAddress.Parse(mask);
			int bits = int.Parse(mask.TrimStart('/'));
			return FromUint(bits == 0 ? 0 : uint.MaxValue << (32 - bits));
		}

		private static uint ToUint(IPAddress address)
		{
			byte[] b = address.GetAddressBytes();
			return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
		}

		private static IPAddress FromUint(uint value)
		{
			return new IPAddress(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
		}
	}
}
