/*
 * Gathers facts about the local process and machine once, in the static constructor, and exposes
 * them through static fields and properties. The executable name is cut down to its file name. The
 * OS version, platform and processor architecture are packed into a 12-byte little-endian block,
 * and the host's addresses are looked up through DNS with a loopback fallback. getIPAddress picks,
 * from those cached addresses, which address to report for a given connection target.
 */
using System;
using System.Net;

namespace InterSystems.XEP.Internal
{
internal static class MachineInfo
{
   /// <summary>
   /// Starts as the full first command-line argument; setExeName trims it in the static
   /// constructor.
   /// </summary>
   internal static string exeName = System.Environment.GetCommandLineArgs()[0];
   internal static string hostName = System.Environment.MachineName;
   internal static readonly string userName = System.Environment.UserName;
   internal static readonly string osArch = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
   internal static readonly int osProcessors = System.Environment.ProcessorCount;
   internal static readonly Int16 osMajorVersion = (Int16)System.Environment.OSVersion.Version.Major;
   internal static readonly Int16 osMinorVersion = (Int16)System.Environment.OSVersion.Version.Minor;
   internal static readonly Int32 osBuildNumber = System.Environment.OSVersion.Version.Build;
   internal static readonly Int16 osPlatformID = (Int16)(int)System.Environment.OSVersion.Platform;
   internal static readonly string osDotNetVersion = System.Environment.Version.ToString();
   internal static string ipAddress = null;
   internal static string[]  ipAddressArray = null;
   private static byte[] osInfo = new byte[12]; // 2 bytes for each 6 elements

    const string loopBackAddress = "127.0.0.1";

    /// <summary>
    /// Runs after all field initializers, so the version fields that setOSInfo reads are already
    /// set.
    /// </summary>
    static MachineInfo()
    {
       setExeName();
       setOSInfo();
       setIPAddress();
    }

    internal static string getIPAddress(string connectIP, string localIP)
    {
       // If the primary server is localhost don't do anything.
       if (String.Compare(connectIP,0,loopBackAddress,0,4) == 0) {
          return loopBackAddress;
       }
       
       // Ensure that connect IP isn't one of the local machines IP addresses.
       for(int i=0; i<ipAddressArray.Length; ++i) {
          if (String.Compare(ipAddressArray[i],connectIP) == 0) {
             // The currrently connected-to server is local, override the value.
             return loopBackAddress;
          }
       }

       // Otherwise prefer the passed in value.
       if (localIP != null) {
          return localIP;
       }

       return ipAddress;
    }

   private static void setExeName()
   {
      // Keeps only the part after the last backslash; with no backslash, LastIndexOf gives -1 and
      // nothing is removed. Example: C:\apps\tool.exe becomes tool.exe.
      exeName = exeName.Remove(0, exeName.LastIndexOf("\\")+1);    
   }
   
   // Collects the local IP addresses; the first one becomes the default address.
   private static void setIPAddress()
   {
      IPAddress[] ipAddressInfo = null;
      try
      {
         // If the address list is empty, the array is empty and ipAddress stays null.
         ipAddressInfo = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
         ipAddressArray = new string[ipAddressInfo.Length];
         for (int i=0;i<ipAddressInfo.Length;i++)
         {
            ipAddressArray[i] = ipAddressInfo[i].ToString();
            if (i==0)
            {
               ipAddress = ipAddressArray[0];
            }
         }
      }
      catch (Exception) {
         // Any lookup failure falls back to a single loopback address and replaces the machine
         // name with localhost.
         hostName = "localhost";
         ipAddress = loopBackAddress;
         ipAddressArray = new string[1];
         ipAddressArray[0] = loopBackAddress;
      }
   }
   
   private static void setOSInfo()
   {
      // Each value is written low byte first. Example: build 7601 (0x1DB1) gives 0xB1, 0x1D, 0x00,
      // 0x00 in positions 4 to 7.
      osInfo[0] = (byte)(osMajorVersion & 0x00FF);
      osInfo[1] = (byte)(osMajorVersion >> 8);
      osInfo[2] = (byte)(osMinorVersion & 0x00FF);
      osInfo[3] = (byte)(osMinorVersion >> 8);
      osInfo[4] = (byte)(osBuildNumber & 0x000000FF);
      osInfo[5] = (byte)(osBuildNumber >> 8);
      osInfo[6] = (byte)(osBuildNumber >> 16);
      osInfo[7] = (byte)(osBuildNumber >> 24);

      osInfo[8] = (byte)(osPlatformID & 0x00FF);
      osInfo[9] = (byte)(osPlatformID >> 8);
      
      Int16 tempArch;
      // Names are compared case-insensitively, and any name beginning with Power matches by
      // prefix; a missing variable or an unlisted name gets 0xFF.
      if (osArch == null)					{ tempArch = 0xFF; }
      else if (osArch.ToUpper().Equals("x86".ToUpper())) 	{ tempArch = 0x00; }
      else if (osArch.ToUpper().Equals("Pentium".ToUpper())) 	{ tempArch = 0x00; }
      else if (osArch.ToUpper().Equals("AMD64".ToUpper())) 	{ tempArch = 0x00; }
      else if (osArch.ToUpper().Equals("IA64".ToUpper())) 	{ tempArch = 0x00; }
      else if (osArch.ToUpper().Equals("COMPACTFRAMEWORK".ToUpper())) 	{ tempArch = 0x00; }
      else if (osArch.ToUpper().Equals("Alpha".ToUpper())) 	{ tempArch = 0x01; }
      else if (osArch.ToUpper().Equals("MIPS".ToUpper())) 	{ tempArch = 0x02; }
      else if (String.Compare(osArch,0,"Power",0,5,true)==0){ tempArch = 0x03; }
      else if (osArch.ToUpper().Equals("sparc".ToUpper())) 	{ tempArch = 0x10; }
      else if (osArch.ToUpper().Equals("PA-RISC".ToUpper())) 	{ tempArch = 0x11; }
      else 							{ tempArch = 0xFF; }

      osInfo[10] = (byte)(tempArch & 0x00FF);
      osInfo[11] = (byte)(tempArch >> 8);
    }

    internal static string ExeName {
       get { return exeName; }
    }
   
    /// <summary>
    /// Returns the cached array itself, so a caller that writes to it changes what every later
    /// caller sees.
    /// </summary>
    internal static byte[] OSInfo {
       get { return osInfo; }
    }
   
    /// <summary>
    /// Returns localhost if the address lookup failed; otherwise returns Environment.MachineName.
    /// </summary>
    internal static string MachineName {
       get { return hostName; }
    }

    internal static string UserName {
       get { return userName; }
    }
} // END-OF-CLASS
} // END-OF-NAMESPACE
