/*
 * Exposes a host plugin named "CLIP" that adds up to three entries under the host's "PluginsMenu"
 * item: import labels, import masks and export images. Each entry opens one window created during
 * Initialize. On Initialize and on every ToolSelected event it adds or removes entries for the
 * current tool and sends a ChangeToolMessage, untagged and again tagged by tool family, which the
 * windows use to adapt. Between an ExportStart and an ExportStop status message the whole plugin
 * menu is disabled and tool changes are only recorded, then replayed on ExportStop. DeInitialize
 * undoes the event subscription, menu entries, messenger registrations and service registration
 * made here.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using ViDi2.Common.Utilities;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.UI;

namespace CLIP
{
	public class Plugin : IPlugin
	{
		/// <summary>
		/// Each constant is both the MenuItem Name given to an entry and the key used to find that
		/// entry again.
		/// </summary>
		private const string ImportLabelPluginName = "Import_Labels";
		private const string ImportMaskPluginName = "Import_Masks";
		private const string ExportPluginName = "Export_Images";

		private MenuItem _importLabelPluginMenuItem;
		private MenuItem _importMaskPluginMenuItem;
		private MenuItem _exportPluginMenuItem;
		private IPluginContext _pluginContext;
		private MenuItem _pluginContainerMenuItem;
		private Message.ExPortStatusCode _exportStatus;
		/// <summary>
		/// Latest tool from Initialize or ToolSelected, read again on ExportStop so the menu
		/// catches up with selections made during an export.
		/// </summary>
		private ITool _currentTool;
		private ImportLabelWindow _importLabelWindow;
		private ImportMaskWindow _importMaskWindow;
		private ExportWindow _exportWindow;

		string IPlugin.Name
		{
			get
			{
				return "CLIP";
			}
		}

		string IPlugin.Description
		{
			get
			{
				return "Cognex Label Import Plugin";
			}
		}

		int IPlugin.Version
		{
			get
			{
				return 1;
			}
		}

		public void DeInitialize()
		{
			// Must follow Initialize, since _pluginContext is used here without a null check.
			_pluginContext.MainWindow.ToolChainViewModel.ToolSelected -= ToolChainViewModel_ToolSelected;
			(_importLabelPluginMenuItem?.Parent as MenuItem)?.Items.Remove(_importLabelPluginMenuItem);
			(_importMaskPluginMenuItem?.Parent as MenuItem)?.Items.Remove(_importMaskPluginMenuItem);
			(_exportPluginMenuItem?.Parent as MenuItem)?.Items.Remove(_exportPluginMenuItem);
			// Unregister drops every messenger registration of each window, including its
			// status-bar and ChangeToolMessage handlers.
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(_importLabelWindow);
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(_importMaskWindow);
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(_exportWindow);
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
			ServiceLocator.Instance.Unregister<IMessageBoxHelper>();
		}

		public void Initialize(IPluginContext context)
		{
			ServiceLocator.Instance.Register<IMessageBoxHelper>(() => new MessageBoxHelper());
			_pluginContext = context;
			_pluginContext.MainWindow.ToolChainViewModel.ToolSelected += ToolChainViewModel_ToolSelected;
			_importLabelWindow = new ImportLabelWindow(_pluginContext);
			_importMaskWindow = new ImportMaskWindow(_pluginContext);
			_exportWindow = new ExportWindow(_pluginContext);
			// First throws if the host menu has no top-level MenuItem named "PluginsMenu", so
			// Initialize fails at this point.
			_pluginContainerMenuItem = context.MainWindow.MainMenu.Items.OfType<MenuItem>().First(i => i.Name == "PluginsMenu");
			var tool = _pluginContext.MainWindow.ToolChainViewModel.Tool;
			// Export
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<Message.ExPortStatusMessage>(this, s =>
			{
				var currentTool = _currentTool;
				switch (s.Element)
				{
					case Message.ExPortStatusCode.ExportStart:
						_exportStatus = Message.ExPortStatusCode.ExportStart;
						// Disabling the container disables every plugin entry beneath it for the
						// length of the export.
						_pluginContainerMenuItem.IsEnabled = false;
						break;
					case Message.ExPortStatusCode.ExportStop:
						_exportStatus = Message.ExPortStatusCode.ExportStop;
						// Replays the updates that ToolSelected skipped while the export ran.
						ControlImportLabelPluginMenuVisibility(currentTool);
						ControlImportMaskPluginMenuVisibility(currentTool);
						ControlExportPluginMenuVisibility(currentTool);
						SendChangeToolMessage(currentTool);
						_pluginContainerMenuItem.IsEnabled = true;
						break;
				}
			});
			// The export handler is already registered, but with no tool no entries are added and
			// no ChangeToolMessage is sent until the first ToolSelected.
			if (tool == null)
			{
				return;
			}
			_currentTool = tool;

			ControlExportPluginMenuVisibility(tool);
			ControlImportLabelPluginMenuVisibility(tool);
			ControlImportMaskPluginMenuVisibility(tool);
			SendChangeToolMessage(tool);
		}

		public ImportLabelWindow ImportLabelWindow => _importLabelWindow;
		public ImportMaskWindow ImportMaskWindow => _importMaskWindow;
		public ExportWindow ExportWindow => _exportWindow;
		
		public void ToolChainViewModel_ToolSelected(ITool tool)
		{
			_currentTool = tool;
			// During an export only _currentTool changes; ExportStop applies it later.
			if (_exportStatus == Message.ExPortStatusCode.ExportStart) return;
			ControlImportLabelPluginMenuVisibility(tool);
			ControlImportMaskPluginMenuVisibility(tool);
			ControlExportPluginMenuVisibility(tool);

			SendChangeToolMessage(tool);
		}

		public void ControlExportPluginMenuVisibility(ITool tool)
		{
			// Any non-null tool gets the export entry; only a null tool removes it.
			if (tool == null)
			{
				if (_pluginContainerMenuItem?.Contains(x => x.Name == ExportPluginName) ?? false)
				{
					var menuItem = _pluginContainerMenuItem?.Find(x => x.Name == ExportPluginName);
					_pluginContainerMenuItem?.Items.Remove(menuItem);
				}

				_exportWindow.Close();
				return;
			}

			// The existing entry is kept, so repeated calls never stack duplicate entries or Click
			// handlers.
			if(_pluginContainerMenuItem?.Contains(x => x.Name == ExportPluginName) ?? false) return;
			_exportPluginMenuItem = new MenuItem
			{
				Name = ExportPluginName,
				Header = "Export Images",
				ToolTip = "Cognex Label Export Plugin"
			};

			_exportPluginMenuItem.Click += (o, e) =>
			{
				// A click while the window is visible does nothing.
				if (_exportWindow.Visibility == System.Windows.Visibility.Visible) { return; }
				_exportWindow.Show();
			};
			_pluginContainerMenuItem?.Items.Add(_exportPluginMenuItem);
		}

		public void ControlImportMaskPluginMenuVisibility(ITool tool)
		{
			if (tool == null)
			{
				if (_pluginContainerMenuItem?.Contains(x => x.Name == ImportMaskPluginName) ?? false)
				{
					var menuItem = _pluginContainerMenuItem?.Find(x => x.Name == ImportMaskPluginName);
					_pluginContainerMenuItem?.Items.Remove(menuItem);
				}

				_importMaskWindow.Close();
				return;
			}

			if (_pluginContainerMenuItem?.Contains(x => x.Name == ImportMaskPluginName) ?? false) return;
			_importMaskPluginMenuItem = new MenuItem
			{
				Name = ImportMaskPluginName,
				Header = "Import Masks",
				ToolTip = "Cognex Mask Import Plugin"
			};

			_importMaskPluginMenuItem.Click += (o, e) =>
			{
				if (_importMaskWindow.Visibility == System.Windows.Visibility.Visible) { return; }
				// File lists are cleared when the window is opened from the menu, not when it is
				// hidden.
				_importMaskWindow.ClearSelectedFiles();
				_importMaskWindow.Show();
			};
			_pluginContainerMenuItem?.Items.Add(_importMaskPluginMenuItem);
		}

		public void ControlImportLabelPluginMenuVisibility(ITool tool)
		{
			
			// Six tool types get the label entry; Classifier, Root, any other type and null remove
			// it.
			switch (tool?.Type)
			{
				case ViDi2.ToolType.Locator:
				case ViDi2.ToolType.Reader:
				case ViDi2.ToolType.Measurer:
				case ViDi2.ToolType.ColorExtractor:
				case ViDi2.ToolType.Detector:
				case ViDi2.ToolType.Segmenter:
					if (_pluginContainerMenuItem?.Contains(x => x.Name == ImportLabelPluginName) ?? false) return;
					_importLabelPluginMenuItem = new MenuItem
					{
						Name = ImportLabelPluginName,
						Header = "Import Labels",
						ToolTip = "Cognex Label Import Plugin"
					};

					_importLabelPluginMenuItem.Click += (o, a) =>
					{
						if (_importLabelWindow.Visibility == System.Windows.Visibility.Visible) { return; }
						_importLabelWindow.ClearSelectedFiles();
						_importLabelWindow.Show();
					};
					_pluginContainerMenuItem?.Items.Add(_importLabelPluginMenuItem);
					break;

				default:
					if (_pluginContainerMenuItem?.Contains(x => x.Name == ImportLabelPluginName) ?? false)
					{
						var menuItem = _pluginContainerMenuItem?.Find(x => x.Name == ImportLabelPluginName);
						_pluginContainerMenuItem?.Items.Remove(menuItem);
					}
					// The label window cancels Closing and hides itself, so this keeps the
					// instance for later clicks.
					_importLabelWindow.Close();
					break;
			}
		}

		public void SendChangeToolMessage(ViDi2.Training.ITool tool)
		{
			ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(() =>
			{
				// The untagged send reaches ImportLabelWindow's handler; each tagged copy below
				// reaches only receivers registered with that token.
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Message.ChangeToolMessage(tool));
			});
			// For example, a Detector yields the untagged message plus one tagged "green", while a
			// null tool or an unlisted type yields only the untagged one.
			switch (tool?.Type)
			{
				case ViDi2.ToolType.Locator:
				case ViDi2.ToolType.Measurer:
				case ViDi2.ToolType.Segmenter:
					ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(() =>
					GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Message.ChangeToolMessage(tool), "red"));
					break;

				case ViDi2.ToolType.ColorExtractor:
				case ViDi2.ToolType.Detector:
				case ViDi2.ToolType.Reader:
					ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(() =>
					GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Message.ChangeToolMessage(tool), "green"));
					break;
				
				case ViDi2.ToolType.Classifier:
				case ViDi2.ToolType.Root:
					ServiceLocator.Instance.GetExistingInstance<IDispatcher>().InvokeAndBlock(() =>
					GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Message.ChangeToolMessage(tool), "blue"));
					break;
			}
		}
	}
}
