/*
 * Manages one project document: it creates, opens, saves and closes it, and imports or exports
 * detail objects as XML, keeping selection and visibility in step with the application's deploy
 * context. Each instance holds at most one SztProject, with its file path and the format read from
 * disk. The static members find all contexts among the deploy context's visible objects. The
 * context observes itself, so selection changes of its project are relayed to the deploy context.
 * New and OpenFromFile close any current project first, then call Show before Select, because
 * Select's check demands a visible project while Show only needs one loaded.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Objects;
using AlveFen.Common.Persistence.Xml;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence.Xml;
using AlveFen.FFrx.Threading;
using AlveFen.Product.Schulzeit.Model;
using AlveFen.Product.Schulzeit.ViewModel;

#endregion

namespace AlveFen.Product.Schulzeit.Controller
{
	public class SztProjectContext : MvcContext, IMvcObserver<SztProject>
	{
#region Constructors

		public SztProjectContext() : base(SztAppController.GetInstance().MetaSession)
		{
			// Built on the same MetaSession as the base context, so serialization works on the
			// session that HaveChanges queries.
			XmlSession = new XmlSession(MetaSession);

			// Self-registration routes this context's own Select/Unselect notifications into
			// Update below.
			AddObserver(this);
		}

#endregion

#region Methods (interface IMvcObserver<SztProject>)

		void IMvcObserver<SztProject>.Update(SztProject observable, MvcObservableStatus status, Object details)
		{
			// Notifications about any other object are ignored, including all of them while
			// Project is null.
			if (observable != Project)
				return;

			// Only selection changes are relayed; Show, Hide, Save and other statuses fall
			// through.
			switch (status)
			{
				case MvcObservableStatus.Select:
					DeployContext.Select(this);
					break;

				case MvcObservableStatus.Unselect:
					DeployContext.UnSelect(this);
					break;
			}
		}

#endregion

#region Properties & Indexers

		public static IEnumerable<SztProjectContext> ProjectContexts
		{
			get
			{
				// A context appears here only while the deploy context lists it among its visible
				// objects.
				return SztAppController.GetInstance().DeployContext.Visible.Select<SztProjectContext>();
			}
		}

		public static SztProjectContext SelectedProjectContext
		{
			get
			{
				// A context counts as selected when its own Selected collection holds its project.
				return ProjectContexts.Where(ct => ct.Selected.Contains(ct.Project)).SingleOrEverDefault();
			}
		}

		public bool IsActive
		{
			get
			{
				// A project that is loaded but not in Visible makes the context inactive.
				return (Project != null) && Visible.Contains(Project);
			}
		}

		public bool HaveChanges
		{
			get
			{
				if (IsActive)
				{
					// Changes are reported when the format recorded from the file does not match
					// the expected one, or when the meta session sees persistence changes anywhere
					// in the project tree.
					return !expectedFileFormat.Compare(fileFormat) || MetaSession.HaveChanges(Project, MetaUsage.Persistence | MetaUsage.Recursive);
				}
				else
				{
					// Inactive contexts never report changes, so SaveAll skips them and Close does
					// not prompt.
					return false;
				}
			}
		}

		public SztProject Project { get; private set; }

		public String FilePath { get; private set; }

		public String FileName
		{
			get
			{
				// Unsaved projects show the "new N" name assigned in New.
				if (String.IsNullOrEmpty(FilePath))
					return alternativeFileName;
				else
					return Path.GetFileName(FilePath);
			}
		}

		public IEnumerable<SztProjectContext> ElseProjectContexts
		{
			get
			{
				return ProjectContexts.Where(ct => ct != this);
			}
		}

		public SztProjectViewModel ProjectViewModel
		{
			get
			{
				// SingleOrDefault yields null with no view model observer and throws if more than
				// one is registered.
				return Observers.OfType<SztProjectViewModel>().SingleOrDefault();
			}
		}

		public MvcViewModel SelectedTaskViewModel
		{
			get
			{
				// With no view model the null-conditional yields null; Single throws if the view
				// model has no "Tasks" child or several.
				return ProjectViewModel?.GetChildren("Tasks").Single()
										.GetChildren("Tasks").SingleOrEverDefault(task => task.IsSelected);
			}
		}
#endregion

#region Methods

		private MvcContext DeployContext
		{
			get { return SztAppController.GetInstance().DeployContext; }
		}

		private XmlSession XmlSession { get; set; }

		private IUIMediator UIMediator
		{
			get { return AppController.GetInstance().UIMediator; }
		}

		public static void SaveAll()
		{
			foreach (var projectContext in ProjectContexts.Where(ct => ct.HaveChanges))
			{
				// Passing true lets an untitled project open a save dialog instead of throwing.
				projectContext.Save(true);
			}
		}

		public static Boolean CloseAll()
		{
			// ToList takes a snapshot first, because closing hides a context and can change the
			// sequence being read; the loop stops at the first cancelled close and leaves the rest
			// open.
			foreach (var projectContext in ProjectContexts.ToList())
			{
				if (!projectContext.Close())
					return false;
			}

			return true;
		}

		public void New()
		{
			// If the user cancels closing the current project, New does nothing.
			if (Project != null && !Close())
				return;

			// The counter is static, so numbers are unique across all contexts: the first untitled
			// project is "new 1", the next "new 2".
			alternativeFileName = String.Format("new {0}", ++newcount);
			Project = MetaSession.CreateInstance<SztProject>(this);

			Project.Insert();

			Show();
			Select();
		}

		public void OpenFromFile(String filePath)
		{
			using (new BenchmarkExecution(this, ".OpenFromFile(" + filePath + ")"))
			{
				foreach (var openedProject in ProjectContexts)
				{
					// Plain string equality, so the same file reached by a differently written
					// path is loaded again.
					if (openedProject.FilePath == filePath)
					{
						openedProject.Select();
						return;
					}
				}

				if (Project != null && !Close())
					return;

				using (new ProgressExecution("Progress_DocumentOpen", new String[] { filePath }))
				{
					var xml = XDocument.Load(filePath);

					// When Evaluate rejects the document nothing is loaded, but the previous
					// project has already been closed.
					if (XDocumentEx.Evaluate(xml, filePath, expectedFileFormat))
					{
						// The format actually found is kept so that HaveChanges can compare it
						// with the expected one.
						XDocumentEx.TryReadNORLARELFormat(xml, out fileFormat);

						Project = XmlSession.Deserialize<SztProject>(xml, this);

						FilePath = filePath;

						RecentDocuments.GetInstance().Add(FilePath);

						Show();
						Select();
					}
				}
			}
		}

		public Boolean OpenFromFile()
		{
			using (new BenchmarkExecution(this, ".OpenFromFile()"))
			{
				String filePath;

				if (UIMediator.OpenFile(AppController.GetInstance().AppName + " Project",
										SztAppController.GetInstance().AppFileExtension, out filePath))
				{
					OpenFromFile(filePath);
					return true;
				}

				return false;
			}
		}

		public Boolean CanSaveToFile(String filePath)
		{
			// Only allow writing to filePath that does not start with root of application.
			return !filePath.StartsWith(AppController.GetInstance().UIMediator.ApplicationPath);
		}

		public void SaveToFile(String fileName)
		{
			// Checked before writing, so only files created by this save are added to recent
			// documents.
			var exists = File.Exists(fileName);

			EnsureProject(true);

			var xml = new XDocument();

			XDocumentEx.WriteXmlDeclaration(xml);
			XDocumentEx.WriteNORLARELFormat(xml, expectedFileFormat);

			XmlSession.Serialize(xml, Project);

			xml.Save(fileName);

			// After a write the stored format equals the expected one, which clears that part of
			// HaveChanges.
			fileFormat = expectedFileFormat;

			FilePath = fileName;

			UpdateObservers(Project, MvcObservableStatus.Save);

			if (!exists)
				RecentDocuments.GetInstance().Add(FilePath);
		}

		public Boolean SaveToFile(Boolean tryexisting = false)
		{
			// With false the path is blanked, so the user is always asked; with true the dialog
			// appears only when no path is known.
			var filePath = tryexisting? FilePath : "";

			if (String.IsNullOrEmpty(filePath))
			{
				if (!UIMediator.SaveFile(AppController.GetInstance().AppName + " Project", SztAppController.GetInstance().AppFileExtension, out filePath))
					return false;
			}

			SaveToFile(filePath);

			return true;
		}

		public void Save(Boolean allownewfile = false)
		{
			// Without allownewfile an untitled project throws instead of prompting.
			if (!allownewfile && String.IsNullOrEmpty(FilePath))
				throw new InvalidOperationException("Unknown Filename!");

			// A known path under ApplicationPath is not reused, so the save dialog appears
			// instead.
			SaveToFile(!String.IsNullOrEmpty(FilePath) && CanSaveToFile(FilePath));
		}

		public String GetDetailsFileExtension<T>()
		{
			var baseext = AppController.GetInstance().AppFileExtension;

			// Vocabulary packages use the base extension plus "vc"; any other type uses the base
			// extension, "_" and its cleaned type name.
			if (typeof(T) == typeof(SztVocabularyPackage))
				return baseext + "vc";
			else
				return baseext + "_" + AppController.GetInstance().CleanName(typeof(T).Name);
		}

		public String GetDetailsFileFormat<T>()
		{
			var basefmt = AppController.GetInstance().AppName;

			if (typeof(T) == typeof(SztVocabularyPackage))
				return basefmt + " " + AppController.GetInstance().UIMediator.GetResourceString("Label_Vocabulary_Words");
			else
				return basefmt + " Details";
		}

		public Boolean ImportDetailsFromXml<T>(XDocument xml, Object parent, out T result) where T : DataObject
		{
			using (new BenchmarkExecution(this, ".ImportDetailsFromXml()"))
			{
				var format = expectedFileFormat;

				format.FileFormat = GetDetailsFileExtension<T>();

				// An empty path is passed because the document may not come from a file.
				if (XDocumentEx.Evaluate(xml, String.Empty, format))
				{
					result = XmlSession.Deserialize<T>(xml, parent);
				}
				else
				{
					result = null;
				}

				// Success means the format was accepted and deserialization produced an object.
				return result != null;
			}
		}

		public Boolean ImportDetailsFromFile<T>(String filePath, Object parent, out T result) where T : DataObject
		{
			using (new ProgressExecution("Progress_DocumentOpen", new String[] { filePath }))
			using (new BenchmarkExecution(this, ".ImportDetailsFromFile(" + filePath + ")"))
			{
				var xml = XDocument.Load(filePath);

				return ImportDetailsFromXml<T>(xml, parent, out result);
			}
		}

		public Boolean ImportDetailsFromFile<T>(Object parent, out T result) where T : DataObject
		{
			using (new BenchmarkExecution(this, ".ImportDetailsFromFile()"))
			{
				String filePath;
				var fileExt = GetDetailsFileExtension<T>();
				var filter = GetDetailsFileFormat<T>();

				if (UIMediator.OpenFile(filter, fileExt, out filePath))
				{
					return ImportDetailsFromFile(filePath, parent, out result);
				}

				result = null;

				return false;
			}
		}

		public Boolean DownloadDetails<T>(Object parent, out T result) where T : DataObject
		{
			using (new BenchmarkExecution(this, ".DownloadDetails()"))
			{
				try
				{
					// The URL combines Homepage, "/download/", the lower-cased app name and the
					// app name with the detail extension.
					var url = AppController.GetInstance().Homepage + "/download/" + AppController.GetInstance().AppName.ToLower() + "/" +
								AppController.GetInstance().AppName + "." + GetDetailsFileExtension<T>();
	
					using (new ProgressExecution("Progress_Download", new String[] { url }))
					{
						return ImportDetailsFromXml(XDocument.Parse(ProductService.RequestOnlineContent(url, String.Empty, false, 20000)), parent, out result);
					}
				}
				catch
				{
					throw new Exception("Download error");
				}
			}
		}

		public XDocument ExportDetailsToXml<T>(T instance) where T : DataObject
		{
			var format = expectedFileFormat;

			format.FileFormat = GetDetailsFileExtension<T>();

			var xml = new XDocument();

			XDocumentEx.WriteXmlDeclaration(xml);
			XDocumentEx.WriteNORLARELFormat(xml, format.TakeOver(fileFormat));

			XmlSession.Serialize(xml, instance);

			return xml;
		}

		public void ExportDetailsToFile<T>(String filePath, T instance) where T : DataObject
		{
			ExportDetailsToXml(instance).Save(filePath);
		}

		public void ExportDetailsToFile<T>(T instance) where T : DataObject
		{
			String filePath = String.Empty;
			var fileExt = GetDetailsFileExtension<T>();

			if (UIMediator.SaveFile(AppController.GetInstance().AppName + " Details", fileExt, out filePath))
				ExportDetailsToFile(filePath, instance);
		}

		public void Select(Boolean dispatch = true)
		{
			if (dispatch)
			{
				// The call re-enters itself with dispatch false through the UI dispatcher, where
				// the actual work runs.
				UIDispatcher.GetInstance().Invoke(() => Select(false), false);
			}
			else
			{
				EnsureProject();

				base.Select(Project);

				// Unselecting all other contexts keeps at most one project selected for
				// SelectedProjectContext.
				UnSelectElse();
			}
		}

		public void UnSelect()
		{
			EnsureProject();

			base.UnSelect(Project);
		}

		public void Show()
		{
			EnsureProject(false);

			DeployContext.UpdateObservers(this, MvcObservableStatus.Show);

			ProvideObservers(Project, MvcObservableStatus.Show);
		}

		public void Hide()
		{
			EnsureProject();

			// Own observers are told first, then the deploy context, mirroring Show's order.
			UpdateObservers(Project, MvcObservableStatus.Hide);

			DeployContext.UpdateObservers(this, MvcObservableStatus.Hide);
		}

		public Boolean Close()
		{
			// Stop Tasks if existing
			foreach (var task in Project.Tasks)
			{
				task.Stop();
			}

			// Ask for Saving
			if (UIMediator != null && HaveChanges)
			{
				Boolean cancel;

				// Confirming saves, and a cancelled save dialog aborts the close; declining
				// discards the changes; cancelling aborts the close.
				if (UIMediator.ConfirmMessage(UIMediator.GetResourceString("Label_CmdDocumentSave"),
												String.Format(UIMediator.GetResourceString("Message_Document_Save"), FileName),
												out cancel, MessageType.Exclamation))
				{
					if (!SaveToFile(true))
						return false;
				}

				if (cancel)
					return false;
			}

			Hide();

			Project = null;
			// Clearing the path lets a later open of the same file pass the duplicate check.
			FilePath = "";

			return true;
		}

		private void EnsureProject(Boolean visible = true)
		{
			if (Project == null)
				throw new InvalidOperationException("No Project is loaded!");

			if (visible && !Visible.Contains(Project))
				throw new InvalidOperationException("No Project is visible!");
		}

		private SztProjectContext SelectFirstElse()
		{
			foreach (var projectContext in ElseProjectContexts)
			{
				projectContext.Select();
				return projectContext;
			}

			return null;
		}

		private void UnSelectElse()
		{
			foreach (var elseProjectContext in ElseProjectContexts)
			{
				elseProjectContext.UnSelect();
			}
		}

#endregion

		/// <summary>
		/// Built once from the application's file extension and version; it is written on save and
		/// checked on open.
		/// </summary>
		private static readonly XDocumentEx.NORLARELFormat expectedFileFormat = new XDocumentEx.NORLARELFormat(SztAppController.GetInstance().AppFileExtension, SztAppController.GetInstance().AppFileVersion);

		private static Int32 newcount = 0;

		/// <summary>
		/// Holds the format read from the opened file or last written; new projects keep the
		/// default value.
		/// </summary>
		private XDocumentEx.NORLARELFormat fileFormat;

		private String alternativeFileName;
	}
}
