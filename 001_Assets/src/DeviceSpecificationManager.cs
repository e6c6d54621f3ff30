/*
 * Loads every device spec line from a bundled text file at construction, then picks one for the
 * running device. It first tries an exact case-insensitive model match, then the highest-ranked
 * generic spec for the platform that fits system memory, then the platform's first spec. The
 * result is always a copy, and its UI scale is written to CController.m_uiScaling. Separate
 * methods fetch a spec line from the patch server and look one up by ID.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Net;
using System.Linq;

internal class DeviceSpecificationManager
{			
	List<DeviceSpecification> m_deviceSpecifications = new List<DeviceSpecification>();
	internal DeviceSpecificationManager()
	{
		TextAsset textFile = ResourceLocator.LoadTextAssetImmediately("device_specifications.txt");
		
		using(StringReader sr = new StringReader(textFile.text))
		{
			string line;
			// Every line, blank ones included, is parsed as a spec, so the file must contain only
			// valid spec lines.
			while((line = sr.ReadLine()) != null)
			{
				DeviceSpecification temp = new DeviceSpecification(line);
				m_deviceSpecifications.Add(temp);
			}
		}
	}
	internal DeviceSpecification RequestOnlineDeviceSpecification()
	{
		string requestedSpec = SystemInfo.deviceModel;
		
		HttpWebRequest request = (HttpWebRequest)NetworkManager.CreatePatchHttpRequest(CUtilities.PATCH_SERVER_ROOT + "DeviceSpecificationRequest.aspx?device=" + requestedSpec + "&platform=" + Application.platform);
		
		try
		{
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			
			if(response.StatusCode == HttpStatusCode.OK)
			{
				using(Stream responseStream = response.GetResponseStream())
				{
					using(StreamReader responseReader = new StreamReader(responseStream))
					{
						string result = responseReader.ReadToEnd();
						// The server signals absence with this text; any other body is parsed as a
						// spec line.
						if(result.Contains("No device spec found"))
						{
							return null;
						}
						else
						{
							return new DeviceSpecification(result);
						}
					}
				}
			}
		}
		catch(Exception e)
		{
			CUtilities.logDebug("Device spec patch server request failed.");
			CUtilities.logDebug(e.ToString());
		}
		
		// A non-OK status or any failure also yields null.
		return null;
	}
	
	internal DeviceSpecification selectDeviceSpecification()
	{
		DeviceSpecification ret = null;

		int screenWidth = Screen.width;
		int screenHeight = Screen.height;
		
		// Swapping makes screenHeight the shorter side, which is what checkScaling uses, whatever
		// the orientation.
		if (screenHeight > screenWidth) 
		{
			screenWidth = Screen.height;
			screenHeight = Screen.width;
		}

 		var query = from p in m_deviceSpecifications
						where p.m_deviceString.Length != 0
						select p;

 		List<DeviceSpecification> list = query.ToList();

		for (int i = 0; i < list.Count; i++) 
		{
			// One spec may name several models separated by '^'.
			string[] deviceStrings = list[i].m_deviceString.Split('^');

			for (int slot = 0; slot < deviceStrings.Count(); slot++)
			{
				string deviceString = deviceStrings.ToArray()[slot].ToLower();
				string spec = SystemInfo.deviceModel.ToLower();
				
				if(deviceString == spec)
				{
					CUtilities.logDebug("found device specific exact match");

					ret = new DeviceSpecification(list[i]);
					checkScaling(ret, screenHeight);
					// break leaves only the inner loop; later specs are still checked, so the last
					// matching spec in the list wins.
					break;
				}
			}
		}

		if (ret == null) {
			CUtilities.logDebug("graphicsMemorySize = " + SystemInfo.graphicsMemorySize);
			CUtilities.logDebug("systemMemorySize = " + SystemInfo.systemMemorySize);

			List<DeviceSpecification> filteredList = m_deviceSpecifications.FindAll (x => x.m_devicePlatformID == (int)Application.platform && x.m_deviceString == string.Empty);
			// Only generic specs whose minimum system memory fits the device remain; the highest
			// rank is taken first.
			filteredList = filteredList.FindAll (x => x.m_minSystemMem <= SystemInfo.systemMemorySize);
			
			filteredList = filteredList.OrderByDescending (x => x.m_rank).ToList();
			
			if (filteredList.Count() > 0){
				
				CUtilities.logDebug ("Using most eligible spec...");
				
				DeviceSpecification local = filteredList.ToArray () [0];
				
				ret = new DeviceSpecification (local);
				
				checkScaling(ret, screenHeight);

				CUtilities.logDebug ("chosen spec: " + ret.m_deviceSpecificationID);

			}else{
				CUtilities.logDebug("using base match for " + Application.platform);

				// Takes the first spec for the platform in file order, whatever its device string;
				// it throws if the platform has no spec.
				var query2 = from p in m_deviceSpecifications
									where p.m_devicePlatformID == (int)Application.platform
									select p;
				
				//our query will have just returned the 'base' device spec for this platform

				
				DeviceSpecification local = query2.ToArray()[0];
				
				ret = new DeviceSpecification(local);
				
				checkScaling(ret, screenHeight);
			}

		}
		
		return ret;
	}
		
	internal void checkScaling(DeviceSpecification ret, int in_screenHeight)
	{
		if(ret.m_scale == 0.0f)
		{
			// Example: a 1080-pixel short side gives 1080/160 = 6.75, floored to 6, halved to a
			// scale of 3.0; 640 pixels gives 2.0.
			ret.m_scale = (float)((Math.Floor(in_screenHeight / 160.0f)) / 2.0);
		}
		
		// The global UI scale is set on every call, even when the spec already had a scale.
		CController.m_uiScaling = ret.m_scale;	
	}
		
	internal bool isTablet(int in_screenHeight, int in_screenWidth)
	{			
		if (Screen.dpi != 0) 
		{
			// Diagonal in inches above 6.5 counts as a tablet; for example, 2048x1536 at 264 dpi
			// is about 9.7. A reported dpi of 0 gives false.
			return System.Math.Sqrt (in_screenWidth * in_screenWidth + in_screenHeight * in_screenHeight) / Screen.dpi > 6.5;
		}
		return false;
	}			
	
	internal DeviceSpecification GetDeviceSpecificationForID(int id)
	{
		for(int i = 0; i < m_deviceSpecifications.Count; i ++)
		{
			// Returns the stored instance rather than a copy, the first one with that ID, or null
			// if there is none.
			if(m_deviceSpecifications[i].m_deviceSpecificationID == id)
			{
				return m_deviceSpecifications[i];
			}
		}
		return null;
	}
	
}
