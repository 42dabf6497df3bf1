/*
 * Extracts the packaged script archive into the writable folder on first run or after a build
 * change, then checks the extracted files against CRC lists. ReleaseScript compares the build
 * stamp in StreamingAssets res.txt with the stamp saved in PlayerPrefs under "resTicks", and
 * re-extracts script.zip on a background thread when they differ. It then runs checkFileCrc for
 * the database list and the resource list, then checkDynamicFileCrc, and stops at the first
 * failure. Any failure wipes the writable folder and PlayerPrefs through DelAllFile. The final
 * status code goes to finishedAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// 包资源释放
/// </summary>
public class PackageRelease
{
	/// <summary>
	/// 资源释放次数————如果第一次释放失败，资源可能会损坏，此时重新释放手机的缓存，再释放，如果再次出错，则认为异常
	/// </summary>
	public int ReleaseScriptCount { get; set; }

	/// <summary>
	/// ReleaseScriptCount is read only to choose between the first-attempt message and the retry
	/// message.
	/// </summary>
	public PackageRelease()
	{
		ReleaseScriptCount = 0;
	}

	/// <summary>
	/// 释放资源
	/// </summary>
	/// <param name="msgAction">状态信息回调函数</param>
	/// <param name="unzipPro">解压进度回调</param>
	/// <param name="finishedAction">完成后回调状态参数：100: 资源释放异常，1：资源释放完成 2：解压压缩包异常</param>
	/// <param name="waitTime">开始前的等待时间（秒）</param>
	/// <returns></returns>
	public IEnumerator ReleaseScript(Action<string> msgAction, Action<double> unzipPro, Action<int> finishedAction, float waitTime)
	{
		//模拟时间给用户看LOGO
		if (waitTime > 0) yield return new WaitForSeconds(waitTime);

		_l.l("=======================current run mode:{0}======================", GameMgr.RunModeData.RunMode);
		if (GameMgr.RunModeData.RunMode == ClientRunMode.PACK)
		{
			msgAction("验证文件中。。。");
			//读取原文件md5
			string fileData = "";
			// The saved stamp is exposed as BuildTicks right away, and is replaced by the new
			// stamp only after a successful extraction.
			string ticks = PlayerPrefs.GetString("resTicks", "");
			GameMgr.Instance.BuildTicks = ticks;
			Uri oldFile = new Uri(Path.Combine(Application.streamingAssetsPath, "res.txt"));
			bool needCopy = false;
			bool loadTicksFinished = false;
			// Status codes: 1 done, 2 archive extraction failed, 3 archive could not be loaded, 4
			// res.txt could not be loaded, 100 delete or CRC failure.
			int finishedStatus = 0;
			yield return FileUtils.Instance.onloadData(
				oldFile.AbsoluteUri,
				data =>
				{
					fileData = data;
					//与本地记录不一致时重新解压
					if (fileData != ticks || fileData == "")
					{
						needCopy = true;
					}
					loadTicksFinished = true;
					finishedStatus = 1;
				},
				() =>
				{
					loadTicksFinished = true;
					// With no res.txt, needCopy stays false, so nothing is extracted and status 4
					// carries on into the CRC checks.
					finishedStatus = 4;    //没有内部文件
				});
			// The load callbacks may finish later, so the coroutine polls the flag once per frame.
			while (!loadTicksFinished)
				yield return new WaitForEndOfFrame();

			if (needCopy)
			{
				if (ReleaseScriptCount > 0)
				{
					msgAction("解压解压异常，正在重试中，请稍候。。。");
				}
				else
				{
					msgAction("正在解压文件中，请稍候。。。");
				}
				//先删除脚本文件
				if (!DelAllFile())
				{
					msgAction("删除旧数据异常。。。");
					finishedAction(100);
					yield break;
				}
				//读取压缩文件
				Uri jarPath = new Uri(Path.Combine(Application.streamingAssetsPath, "script.zip"));
				bool unzipFinished = false;
				_l.l("解压文件：{0} => {1}", jarPath.AbsoluteUri, FileUtils.Instance.WritablePath + "script/");

				yield return FileUtils.Instance.onloadData(
					jarPath.AbsoluteUri,
					(path, bytes) =>
					{
						_l.time("unzip", "start");
						//开启线程读取
						Thread th = new Thread(() =>
						{
							if (ZipUtil.unApk(bytes, FileUtils.Instance.WritablePath + "script/", unzipPro))
							{
								_l.time("unzip", "end");
								unzipPro(1);
								GameMgr.Instance.BuildTicks = fileData;
								finishedStatus = 1;
							}
							else
							{
								finishedStatus = 2;
							}
							unzipFinished = true;
						});
						th.Start();
					},
					() =>
					{
						finishedStatus = 3;
						unzipFinished = true;
					});
				while (!unzipFinished)
					yield return new WaitForEndOfFrame();
			}

			// The new stamp is saved only on success; otherwise it is cleared so the next launch
			// sees a mismatch and extracts again.
			if (finishedStatus == 1)
			{
				PlayerPrefs.SetString("resTicks", fileData);
			}
			else
			{
				PlayerPrefs.SetString("resTicks", "");
			}

			_l.l("releaseScript,finishedStatus:{0}", finishedStatus);
			msgAction("校验文件中。。。");
			yield return new WaitForEndOfFrame();

			{
				bool checkRetIsFail = false;
				// The callback receives true on a mismatch; DelAllFile then also clears resTicks,
				// so the next run re-extracts.
				yield return checkFileCrc(msgAction, "db_crc.txt", (ret) =>
				{
					if (ret)
					{
						checkRetIsFail = true; //返回true表示校验失败
						DelAllFile();
					}
					_l.l("checkDbFileCrc 方法执行完");
				});

				_l.l("checkDbFileCrc 方法之后");

				// The checks run in order, database list, resource list, then dynamic list, and
				// each runs only if the one before passed.
				if (checkRetIsFail)
				{
					finishedStatus = 100;
				}
				else
				{
					//资源文件校验
					yield return checkFileCrc(msgAction, "res_crc.txt", (ret) =>
					{
						if (ret)
						{
							checkRetIsFail = true; //返回true表示校验失败
							DelAllFile();
						}
						_l.l("checkDbFileCrc 方法执行完");
					});

					_l.l("checkDbFileCrc 方法之后");

					if (checkRetIsFail)
					{
						finishedStatus = 100;
					}
					else
					{
						// Local dynamic resource records are loaded first so checkDynamicFileCrc
						// can compare against them.
						yield return BundleMgr.Instance.LoadDynamicRes();//校验查出有更新在读取动态配置
						yield return checkDynamicFileCrc(msgAction, (ret) =>//动态资源文件校验
						{
							if (ret)
							{
								checkRetIsFail = true; //返回true表示校验失败
								DelAllFile();
							}
							_l.l("checkDynamicFileCrc 方法执行完");
						});
						_l.l("checkDynamicFileCrc 方法之后");

						if (checkRetIsFail)
						{
							finishedStatus = 100;
						}
					}
				}
			}
			finishedAction(finishedStatus);
		}
		else
		{
			// Outside PACK mode, success is reported without extracting or checking anything.
			_l.l("==========================不是打包模式不进行文件校验=====================================");
			finishedAction(1);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Returns true when the wipe succeeds. On an exception it clears PlayerPrefs and deletes the
	/// whole folder directly, then returns false.
	/// </summary>
	public bool DelAllFile()
	{
		try
		{
			//删除记录
			PlayerPrefs.DeleteAll();
			//删除文件
			FileUtils.Instance.DeleteDic(FileUtils.Instance.WritablePath);
			// A directory that is still not empty after DeleteDic is removed recursively.
			if (!FileUtils.Instance.isEmptyDic(FileUtils.Instance.WritablePath))
			{
				Directory.Delete(FileUtils.Instance.WritablePath, true);
			}
			return true;
		}
		catch (Exception)
		{
			PlayerPrefs.DeleteAll();
			Directory.Delete(FileUtils.Instance.WritablePath, true);
			return false;
		}
	}

	/// <summary>
	/// 文件校验
	/// </summary>
	/// <returns></returns>
	private IEnumerator checkFileCrc(Action<string> msgAction, string fileName, Action<bool> retBack)
	{
		//验证res文件
		string filePath = FileUtils.Instance.WritablePath + fileName;

		if (FileUtils.Instance.ExistFile(filePath))
		{
			//验证字符
			string result = FileUtils.Instance.GetStringFromFile(filePath);
			_l.l("验证文件：" + filePath);
			_l.l("验证文件内容：" + result);
			// The list is a JSON object mapping each path relative to WritablePath to its expected
			// CRC value.
			Dictionary<string, object> dbContent = JsonMapper.ToObject<Dictionary<string, object>>(result);

			Stopwatch sw = new Stopwatch();
			sw.Start();
			int index = 0;
			int count = dbContent.Count;
			string strRate = "";
			foreach (KeyValuePair<string, object> kv in dbContent)
			{
				index++;
				long crc = CrcUtil.Crc32File(FileUtils.Instance.WritablePath + kv.Key);
				long fileCrc = _c.ToLong(kv.Value.ToString());
				_l.l("file: {0},crc:{1},calCrc:{2}", FileUtils.Instance.WritablePath + kv.Key, kv.Value, crc);
				// The first mismatch reports failure and ends the check; the list file is kept,
				// and nothing after it is checked.
				if (fileCrc != crc)
				{
					_l.l("文件校验不一致，" + FileUtils.Instance.WritablePath + kv.Key);
					retBack(true);//返回true表示校验失败
					yield break;
				}
				// Progress is reported and one frame is yielded at most once per 30 ms of
				// checking, so long lists do not freeze the screen.
				if (sw.ElapsedMilliseconds > 30)
				{
					strRate = "校验资源文件中(" + index + "/" + count + ")";
					_l.l(strRate);
					msgAction(strRate);
					yield return new WaitForEndOfFrame();
					sw.Reset();
					sw.Start();
				}
			}
			_l.l("删除文件：" + filePath);
			//校验后删除校验文件
			FileUtils.Instance.DelFile(filePath);

			strRate = "校验资源文件中(" + index + "/" + count + ")";
			_l.l(strRate);
			msgAction(strRate);
		}
		else
		{
			_l.l("未发现校验文件：" + filePath);
		}

		// A missing list file counts as a pass.
		retBack(false);
		yield return new WaitForEndOfFrame();

	}

	/// <summary>
	/// 文件校验
	/// </summary>
	/// <returns></returns>
	private IEnumerator checkDynamicFileCrc(Action<string> msgAction, Action<bool> retBack)
	{
		//验证动态资源文件资源文件
		string filePath = FileUtils.Instance.WritablePath + "dynamicres_crc.txt";

		if (FileUtils.Instance.ExistFile(filePath))
		{
			//验证字符
			string result = FileUtils.Instance.GetStringFromFile(filePath);
			_l.l("验证文件：" + filePath);
			_l.l("验证文件内容：" + result);
			// The file holds a JSON array of records with Name, ResName, Version, Crc, Path and
			// Domain.
			List<Dictionary<string, object>> dbContent = JsonMapper.ToObject<List<Dictionary<string, object>>>(result);

			Stopwatch sw = new Stopwatch();
			sw.Start();
			int index = 0;
			int count = dbContent.Count;
			string strRate = "";
			if (_v.isNotEmpty(dbContent))
			{
				foreach (Dictionary<string, object> kv in dbContent)
				{
					index++;
					DynamicResData data = new DynamicResData();
					data.Name = (string)kv["Name"];
					data.ResName = (string)kv["ResName"];
					data.Version = (int)kv["Version"];
					data.Crc = (string)kv["Crc"];
					data.Path = (string)kv["Path"];
					data.Domain = (string)kv["Domain"];
					data.Downloaded = false;

					// A record is stored with Downloaded false when its ResName is unknown locally
					// or its Crc differs from the stored one. A known entry with the same Crc
					// keeps its local record.
					if (BundleMgr.Instance.ContainsDynamicRes(data.ResName))//下载过哪些资源
					{
						DynamicResData dataLocal = BundleMgr.Instance.GetDynamicRes(data.ResName);
						if (data.Crc != dataLocal.Crc)    //对比资源文件（和服务器上面的资源文件进行对比）
						{
							data.Downloaded = false;    //没有更新
							BundleMgr.Instance.PutDynamicRes(data);
						}
					}
					else
					{
						data.Downloaded = false;    //没有更新
						BundleMgr.Instance.PutDynamicRes(data);
					}

					if (sw.ElapsedMilliseconds > 30)
					{
						strRate = "校验资源文件中(" + index + "/" + count + ")";
						_l.l(strRate);
						msgAction(strRate);
						yield return new WaitForEndOfFrame();
						sw.Reset();
						sw.Start();
					}
				}
				// All changed records are saved together after the loop.
				BundleMgr.Instance.SaveDynamicRes();
			}

			_l.l("删除文件：" + filePath);
			//校验后删除校验文件
			FileUtils.Instance.DelFile(filePath);

			strRate = "校验动态资源文件中(" + index + "/" + count + ")";
			_l.l(strRate);
			msgAction(strRate);
		}
		else
		{
			if (BundleMgr.Instance.dynamicResDatas.Count == 0)
			{
				_l.l("动态配置为空且没有校验文件" + filePath);
			}
			_l.l("未发现校验文件：" + filePath);
		}

		// This check never reports failure; it only marks changed dynamic resources as not yet
		// downloaded.
		retBack(false);
		yield return new WaitForEndOfFrame();

	}
}
