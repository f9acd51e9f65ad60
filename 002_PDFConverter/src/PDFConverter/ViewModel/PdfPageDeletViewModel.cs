using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PDFConverter.Helper;
using PDFConverter.Models;
using PDFConverter.Utils;
using PDFiumSharp;
using PDFConverter.Extension;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using GoogleAnalysis.Shared;
using PDFConverter.Enums;
using PDFConverter.Views;
using PDFConverter.LimitToast;
using NetPowAnalysis;
using PdfSharp.Pdf.Security;
using PdfSharp.Pdf.IO;

namespace PDFConverter.ViewModel
{

	/// <summary>
	/// PDF页面删除
	/// </summary>
	public class PdfPageDeletViewModel : PdfBaseModel
	{
		public PdfDocument CurrentDocument;
		private ObservableCollection<PdfPageInfo> pdfPageInfos = new ObservableCollection<PdfPageInfo>();
		/// <summary>
		/// Created signalled, so the WaitOne in ConvertToImages returns at once unless something
		/// resets it.
		/// </summary>
		private ManualResetEvent resetEvent = new ManualResetEvent(true);
		/// <summary>
		/// Guards every read, render, close and swap of CurrentDocument across the UI thread and
		/// worker tasks.
		/// </summary>
		private readonly object documentLock = new object();
		public ObservableCollection<PdfPageInfo> PdfPageInfos
		{
			get => pdfPageInfos;
			set=> pdfPageInfos = value;
		}

		public string FilePath { get; set; }

		private string selectedPages;
		private CancellationTokenSource tokenSource;
		public string SelectedPages
		{
			get { return selectedPages; }
			set
			{
				Set(ref selectedPages, value);
			}
		}

		public List<int> PdfPageSelectIndex { get; set; }

		public RelayCommand PdfDeletPageCommand { get; private set; }

		public RelayCommand RightKeyCmd { get; set; }

		public RelayCommand<ListBoxItem> ListBoxItemUnloadedCommand { get; set; } = null;

		public RelayCommand<ListBoxItem> ListBoxItemloadedCommand { get; set; } = null;

		public PdfPageDeletViewModel()
		{
			PdfDeletPageCommand = new RelayCommand(PdfDeletPageMethod);

			RightKeyCmd = new RelayCommand(RightKeyMethod);

			ListBoxItemUnloadedCommand = new RelayCommand<ListBoxItem>(ListBoxItemUnloaded);

			ListBoxItemloadedCommand = new RelayCommand<ListBoxItem>(ListBoxItemloaded);
		}

		/// <summary>
		/// Only the first associated file is used. ClearExeAction runs only when the file loads,
		/// not after the size toast or the password dialog.
		/// </summary>
		private async void RightKeyMethod()
		{
			string eventName = "PDF删除页面";
			string eventActionType = "添加文件-右键菜单";
			string[] fileNames = App.AssociateFiles;
			if (fileNames.Count() > 0)
			{
				NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束");
				AnalysisServices.SendDataBuriedPoint("PDF-PDF删除页面-选择文件");
				AnalysisServices.SendDataBuriedPoint("使用PDF删除页面功能");
				Clear();
				FilePath = fileNames.First();
				FileInfo fileInfo = new FileInfo(FilePath);
				if (fileInfo.Length > 2097152L && !SettingService.Instance.IsVip)
				{
					await LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFDeletPage, true, false);
					return;
				}
				if (PdfExtractorUtility.IsPasswordProtected(FilePath))
				{
					ShowPasswordInputWindow(fileInfo);
					return;
				}
				await GetFileDetailsInfo(new[] { fileNames.First() });
				await ConvertToImages(fileNames.First());
				App.ClearExeAction();
			}
		}

		public override void DragEnter(DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effects = DragDropEffects.Link;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}
		public override async void Drop(DragEventArgs e)
		{
			string eventName = "PDF删除页面";
			string eventActionType = "添加文件-拖拽";
			// Only paths ending in .pdf (any case) are kept, and only the first of them is loaded.
			string[] fileNames = ((string[])e.Data.GetData(DataFormats.FileDrop)).Where(x => Path.GetExtension(x).ToLower() == ".pdf").ToArray();
			if (fileNames.Count() > 0)
			{
				NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束");
				AnalysisServices.SendDataBuriedPoint("PDF-PDF删除页面-选择文件");
				AnalysisServices.SendDataBuriedPoint("使用PDF删除页面功能");
				Clear();
				FilePath = fileNames.First();
				FileInfo fileInfo = new FileInfo(FilePath);
				if (!SettingService.Instance.IsVip&&fileInfo.Length > 2097152L && !SettingService.Instance.IsVip)
				{
					await LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFDeletPage, true, false);
					return;
				}
				if (PdfExtractorUtility.IsPasswordProtected(FilePath))
				{
					ShowPasswordInputWindow(fileInfo);
				}
				else
				{
					await GetFileDetailsInfo(new[] { fileNames.First() });
					await ConvertToImages(fileNames.First());
				}
			}
		}

		private void ShowPasswordInputWindow(FileInfo fileInfo)
		{
			PasswordInputWindow passwordInputWindow = new PasswordInputWindow();
			passwordInputWindow.DataContext = new PasswordInputViewModel
			{
				FileInfo = fileInfo,
				SureDelegate = PasswordSureAction
			};
			passwordInputWindow.Owner = Application.Current.MainWindow;
			passwordInputWindow.ShowDialog();
		}

		/// <summary>
		/// Writes the decrypted copy to the desktop. It then reopens that copy with the password,
		/// strips its encryption and saves it over itself before loading it. Returns true only on
		/// that path.
		/// </summary>
		public bool PasswordSureAction(FileInfo fileInfo, string password)
		{
			PdfSharp.Pdf.PdfDocument outputDocument;
			var time = DateTime.Now.ToString("MM-dd-hh-mm-ss");
			var sourceFileName = Path.GetFileName(FilePath);
			var fileName = $"{time}-{sourceFileName}";
			string outFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), fileName);
			try
			{
				var result = PdfExtractorUtility.Decode(FilePath, outFilePath, password);
				if (string.IsNullOrEmpty(result))
				{
					// Open the output document
					outputDocument = PdfReader.Open(outFilePath, password, PdfDocumentOpenMode.Modify);
				}
				else
				{
					if (result.Contains("owner password"))
					{
						System.Windows.MessageBox.Show("请输入编辑密码，而不是打开密码");
						return false;
					}
					else if (result.Equals("Bad user password"))
					{
						System.Windows.MessageBox.Show("密码错误");
						return false;
					}
					else
					{
						System.Windows.MessageBox.Show("打开失败");
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				if (ex.Message.Equals("The specified password is invalid."))
				{
					System.Windows.MessageBox.Show("密码错误");
					return false;
				}
				else
				{
					System.Windows.MessageBox.Show("打开失败");
					return false;
				}
			}
			// A copy with no pages counts as a failed open.
			if (outputDocument != null && outputDocument.PageCount > 0)
			{
				outputDocument.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
				string errorMessage = "";
				if (outputDocument.CanSave(ref errorMessage))
				{
					outputDocument.Save(outFilePath);
					GetFileDetailsInfo(new[] { outFilePath });
					ConvertToImages(outFilePath);
				}
				else
				{
					System.Windows.MessageBox.Show("打开失败");
					return false;
				}
			}
			else
			{
				System.Windows.MessageBox.Show("打开失败");
				return false;
			}
			return true;
		}

		public override void DeleteRowPdf(PdfFileDetail pdfFileDetail)
		{
			string eventName = "PDF删除页面";
			string eventActionType = "删除文件";
			NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "");
			PdfFileDetails.Remove(pdfFileDetail);
			PdfPageInfos.Clear();
			// Cancels the thumbnail loop before the document it reads from is closed.
			this.tokenSource.Cancel();
			lock (documentLock)
			{
				CurrentDocument?.Close();
				CurrentDocument = null;
			}
			IsEnableStart = false;
		}

		public void Clear()
		{
			PdfFileDetails?.Clear();
			PdfPageInfos?.Clear();
			this.tokenSource?.Cancel();
			lock (documentLock)
			{
				CurrentDocument?.Close();
				CurrentDocument = null;
			}
			IsEnableStart = false;
		}

		/// <summary>
		/// Clear runs before the dialog opens, so cancelling the dialog still leaves no document
		/// loaded.
		/// </summary>
		public async override void LoadPdf()
		{
			Clear();
			string eventName = "PDF删除页面";
			string eventActionType = "添加文件-选取";
			NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "开始");
			
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "(*.pdf)|*.pdf";
			if (dialog.ShowDialog().Value)
			{
				NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束");
				AnalysisServices.SendDataBuriedPoint("PDF-PDF删除页面-选择文件");
				AnalysisServices.SendDataBuriedPoint("使用PDF删除页面功能");
				PdfPageInfos.Clear();
				FilePath = dialog.FileName;
                FileInfo fileInfo = new FileInfo(FilePath);
				if (fileInfo.Length > 2097152L && !SettingService.Instance.IsVip)
				{
					await LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFDeletPage, true, false);
					return;
				}
				if (PdfExtractorUtility.IsPasswordProtected(FilePath))
				{
					ShowPasswordInputWindow(fileInfo);
				}
				else
				{
					await GetFileDetailsInfo(new[] { FilePath });
					await ConvertToImages(FilePath);
				}
			}
			else
			{
				NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "取消");
			}
		}

		private async void PdfDeletPageMethod()
		{
			// Ignored while the loading overlay is visible.
			if (LoadVisibility == Visibility.Visible)
			{
				return;
			}
			string eventName = "PDF删除页面";
			string eventActionType = "删除文件";
			NetPowAnalysisManager.TrackCustomEventReport("点击删除", "", eventActionType, "");
			AnalysisServices.SendDataBuriedPoint("PDF-PDF删除页面-删除页面");
			if (SettingService.Instance.IsVip)
			{
				NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "开始");
				var list = PdfFileDetails.Where(x => x.IsChecked).ToList();
				await DeleteSelectedPagesAsync(list, eventName, eventActionType);
			}
			else
			{
				NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束-因用户为非VIP");
				var currIsVip = SettingConfig.Instance.IsVip();
				var launchDays = SettingConfig.Instance.LaunchDays;
				var launchTimes = SettingConfig.Instance.LaunchTimes;
				NetPowAnalysisManager.TrackVipVisitEventReport("VIP购买", "进入VIP", launchDays, launchTimes, currIsVip, false, currIsVip, eventName);
				// Non-VIP users delete pages only if the limit toast returns true.
				var isRemoveLimitSuccess = await LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFDeletPage, false, true);
				if (isRemoveLimitSuccess)
				{
					NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "开始");
					var list = PdfFileDetails.Where(x => x.IsChecked).ToList();
					await DeleteSelectedPagesAsync(list, eventName, eventActionType);
				}
			}
		}

		/// <summary>
		/// Works on the first checked file only. IsEnableStart is false while pages are removed and
		/// is set back to true on the normal exits.
		/// </summary>
		public async Task DeleteSelectedPagesAsync(List<PdfFileDetail> list,string eventName, string eventActionType)
		{
			if (list.Count > 0)
			{
				IsEnableStart = false;
				var pdf = list.First();
				pdf.Progress = 0;
				bool isSuccess = false;
				// Output is OutPath/FileName_HH_mm_ss plus the source extension, e.g. a run at
				// 14:05:09 gives FileName_14_05_09.pdf.
				var path = Path.Combine(OutPath, $"{pdf.FileName}_{DateTime.Now:HH_mm_ss}{Path.GetExtension(pdf.FilePath)}");
				if (File.Exists(pdf.FilePath) == false)
				{
					NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
					System.Windows.MessageBox.Show("找不到"+ pdf.FileName + "文件");
					IsEnableStart = true;
					return;
				}
				await Task.Run(() =>
					{
						try
						{
							if (PdfPageSelectIndex == null || PdfPageSelectIndex.Count <= 0)
							{
								NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
								return;
							}
							// Non-VIP users keep only the first five entries of the list in list
							// order.
							if (!SettingService.Instance.IsVip && PdfPageSelectIndex.Count() > 5)
							{
								// 如果用户要删除的页数大于可修改的页数，则自动到最大可删除页数为止
								PdfPageSelectIndex = PdfPageSelectIndex.Take(5).ToList();
							}
							lock (documentLock)
							{
								// 以下代码不要改变循环顺序，免得删除处自动为序号重新编排
								int count = 1;
								// Page numbers are 1-based. Removing from the end of an ascending
								// list keeps the earlier numbers valid. For example, deleting 2
								// and 5 of 6 removes 5 first; removing 2 first would turn page 5
								// into page 4.
								for (int i = PdfPageSelectIndex.Count -1; i >= 0; i--)
								{
									var index = PdfPageSelectIndex[i];
									// Numbers outside 1..Pages.Count are skipped but still advance
									// the progress.
									if (CurrentDocument.Pages.Count >= index && index > 0)
									{
										CurrentDocument.Pages.RemoveAt(index - 1);
									}
									// Progress is the share of entries processed, e.g. with 4
									// entries 25, 50, 75, 100.
									pdf.Progress = (int)((double)count / PdfPageSelectIndex.Count() * 100);
									count++;
								}
								// Removing every page saves nothing and counts as a failure.
								if (CurrentDocument.Pages.Count > 0)
								{
									CurrentDocument.Save(path);
									isSuccess = true;
								}
								else
								{
									isSuccess = false;
								}
							}
						}
						catch(Exception)
						{
							NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
							isSuccess = false;
						}
					});
				if (isSuccess)
				{
					// 由于上面的删除操作是对CurrentDocument.Pages.RemoveAt，这会删除存放在CurrentDocument里的数据，
					// 从而导致导致CurrentDocument对象的数据不完整了（有一部分的数据被置成null了），因此后续转换操作会有异常，
					// 故下面是退出数据重新让CurrentDocument存放最新的数据
					lock (documentLock)
					{
						CurrentDocument?.Close();
						try
						{
							CurrentDocument = new PdfDocument(pdf.FilePath);
						}
						catch (Exception)
						{
							NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
							throw;
						}
					}
					Process.Start("Explorer", "/select," + path);
					NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束");
					AnalysisServices.SendDataBuriedPoint("PDF-PDF删除页面-删除页面");
					if (!SettingService.Instance.IsVip)
					{
						await LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFDeletPage, false, false);
					}
				}
				else
				{
					lock (documentLock)
					{
						CurrentDocument?.Close();
						CurrentDocument = new PdfDocument(pdf.FilePath);
					}
					NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
				}
				IsEnableStart = true;
			}

		}

		public Task ConvertToImages(string fileName)
		{
			// Replaces the previous token source; Clear and DeleteRowPdf cancel through this
			// field.
			tokenSource = new CancellationTokenSource();
			var token = this.tokenSource.Token;
			return Task.Run(() =>
			{
				resetEvent.WaitOne();
				PdfDocument pdfDocument = new PdfDocument(fileName);
				lock (documentLock)
				{
					CurrentDocument?.Close();
					// The old document is closed and the new one installed under the lock, so a
					// render in progress never sees a closed document.
					CurrentDocument = pdfDocument;
				}
				// Only placeholders with 1-based PageIndex are added here; images are rendered
				// when their list item loads.
				for (int i = 0; i < pdfDocument.Pages.Count; i++)
				{
					if (token.IsCancellationRequested)
					{
						break;
					}
					// Invoke blocks until the add has run, so the captured loop variable i still
					// holds this iteration's value.
					Application.Current?.Dispatcher.Invoke(() =>
					{
						PdfPageInfos.Add(new PdfPageInfo()
						{
							PageIndex = i + 1,
						});
					});
				}
			}, token);
		}

		private void ListBoxItemUnloaded(ListBoxItem item)
		{
			if (CurrentDocument == null || pdfPageInfos.Count <= 0)
			{
				return;
			}
			// Tag holds the 1-based page number. Numbers past the current list are ignored.
			int pageIndex = (int)item.Tag;
			if (pageIndex > pdfPageInfos.Count) return;
			var pageInfo = pdfPageInfos[pageIndex - 1];
			if (!(pageInfo.PageImage is null))
			{
				pageInfo.PageImage = null;
				
			}
			// Forces a collection on page numbers divisible by 11 (11, 22, 33 …) to release
			// dropped thumbnails.
			if (pageIndex % 11 == 0)
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}
		private async void ListBoxItemloaded(ListBoxItem item)
		{
			if (CurrentDocument == null || pdfPageInfos.Count <= 0)
			{
				return;
			}
			int pageIndex = (int)item.Tag;
			await RenderImage(pageIndex);
		}

		private async Task RenderImage(int pageIndex)
		{
			await Task.Run(() =>
			{

				using (PDFiumBitmap bitmap = new PDFiumBitmap(100, 140, true))
				{
					lock (documentLock)
					{
						// Checked under the lock because the document may be swapped or closed
						// between the item loading and this task running.
						if (this.CurrentDocument == null || pageIndex > this.CurrentDocument.Pages.Count) return;
						PdfPage page = this.CurrentDocument.Pages[pageIndex - 1];
						page.Render(bitmap, PDFiumSharp.Enums.PageOrientations.Normal, PDFiumSharp.Enums.RenderingFlags.None);
					}
					var pageInfo = pdfPageInfos[pageIndex - 1];
					var app = Application.Current;
					if (app == null) return;
					app.Dispatcher.Invoke(() =>
					{
						using (var stream = bitmap.AsBmpStream(72, 72))
						{
							using (var imageSource = System.Drawing.Image.FromStream(stream))
							{
								// The thumbnail is created on the dispatcher thread and has the
								// same 100×140 size as the render bitmap.
								pageInfo.PageImage = imageSource.GetThumbnailImage(100, 140, null, IntPtr.Zero).ToBitmapImage();
							}
						}
					});
				}
			});
		}

		/// <summary>
		/// Writes every page as FileName_i.jpg with 0-based i, at 100×140 and 300 dpi. First throws
		/// when no file detail is checked.
		/// </summary>
		public void PdfToPic(string filePath)
		{
			var pdfFile = PdfFileDetails.Where(x => x.IsChecked).ToList().First();
            using (PdfiumViewer.PdfDocument pdfDocument = PdfiumViewer.PdfDocument.Load(filePath))
            {
				int pageCount = pdfDocument.PageCount;
				for (int i = 0; i < pageCount; i++)
				{
					System.Drawing.Size size = new System.Drawing.Size(100, 140);
					var outputPath = Path.Combine(OutPath, $"{pdfFile.FileName}_{i}.jpg");
					RenderPage(filePath, i, size, outputPath);
				}
			}
		}

		private void RenderPage(string filePath, int pageNumber, System.Drawing.Size size, string outputPath, int dpi = 300)
		{
            using (PdfiumViewer.PdfDocument document = PdfiumViewer.PdfDocument.Load(filePath))
            {
				using (var outputStream = new FileStream(outputPath, FileMode.Create))
				{
					using (System.Drawing.Image image = GetPageImage(pageNumber, size, document, dpi))
					{
						image.Save(outputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
					}
				}
			}
		}

		private static System.Drawing.Image GetPageImage(int pageNumber, System.Drawing.Size size, PdfiumViewer.PdfDocument document, int dpi)
		{
			return document.Render(pageNumber, size.Width,
								   size.Height, dpi, dpi,
								   PdfiumViewer.PdfRenderFlags.Annotations);
		}
	}
}
