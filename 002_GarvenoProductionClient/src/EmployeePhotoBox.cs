/*
 * Shows an employee's photo, taking the id and photo key from Employee when it is set and from
 * EmployeeId and PhotoId otherwise. Any change to those inputs or to DefaultPhotoUrl rebuilds the
 * read-only PhotoSource. A PNG already cached under the application data folder is loaded from
 * disk. Otherwise the default picture is shown while the photo is fetched over REST, saved to the
 * cache and then shown.
 */
using Garveno.Client;
using Garveno.ProductionClient.Models;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Garveno.ProductionClient
{
	public class EmployeePhotoBox : Control
    {
		private const string defaultPhotoUrl = "pack://application:,,,/Resources/Images/no_photo.png";

		/// <summary>
		/// Held while SaveImageToLocalAsync replaces a cached file and while ImageFromLocal reads
		/// one, so the two never overlap within this control.
		/// </summary>
		private readonly object localFileLock = new object();

        public static readonly DependencyProperty DefaultPhotoUrlProperty =
			DependencyProperty.Register("DefaultPhotoUrl",
				typeof(Uri),
				typeof(EmployeePhotoBox),
				new PropertyMetadata(new Uri(defaultPhotoUrl)));
		public static readonly DependencyProperty EmployeeProperty =
			DependencyProperty.Register("Employee",
				typeof(Employee),
				typeof(EmployeePhotoBox));
		public static readonly DependencyPropertyKey PhotoSourcePropertyKey =
			DependencyProperty.RegisterReadOnly("PhotoSource",
				typeof(ImageSource),
				typeof(EmployeePhotoBox),
				new FrameworkPropertyMetadata(new BitmapImage(new Uri(defaultPhotoUrl)), FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty PhotoSourceProperty = PhotoSourcePropertyKey.DependencyProperty;
		public static readonly DependencyProperty EmployeeIdProperty =
			DependencyProperty.Register("EmployeeId",
				typeof(Int32),
				typeof(EmployeePhotoBox));
		public static readonly DependencyProperty PhotoIdProperty =
			DependencyProperty.Register("PhotoId",
				typeof(String),
				typeof(EmployeePhotoBox));

		static EmployeePhotoBox()
        {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(EmployeePhotoBox), new FrameworkPropertyMetadata(typeof(EmployeePhotoBox)));
        }

		public Employee Employee
        {
			get { return (Employee)GetValue(EmployeeProperty); }
			set { SetValue(EmployeeProperty, value); }
        }
		public Uri DefaultPhotoUrl
		{
			get { return (Uri)GetValue(DefaultPhotoUrlProperty); }
			set { SetValue(DefaultPhotoUrlProperty, value); }
		}
		public ImageSource PhotoSource
		{
			get { return (ImageSource)GetValue(PhotoSourceProperty); }
			private set { SetValue(PhotoSourcePropertyKey, value); }
		}
		public String PhotoId
		{
			get { return (String)GetValue(PhotoIdProperty); }
			set { SetValue(PhotoIdProperty, value); }
		}
		public Int32 EmployeeId
		{
			get { return (Int32)GetValue(EmployeeIdProperty); }
			set { SetValue(EmployeeIdProperty, value); }
		}

		/// <summary>
		/// Each of the four inputs triggers a full rebuild, so setting Employee and then PhotoId
		/// starts two loads one after the other.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property == EmployeeProperty)
			{
				this.BuildPhotoSource();
			}
			else if (e.Property == DefaultPhotoUrlProperty)
			{
				this.BuildPhotoSource();
			}
			else if (e.Property == EmployeeIdProperty)
			{
				this.BuildPhotoSource();
			}
			else if (e.Property == PhotoIdProperty)
			{
				this.BuildPhotoSource();
			}
		}

		private async void BuildPhotoSource()
		{
			// Employee wins over the standalone properties: an Employee with Id 7 and Photo "a1"
			// gives 7 and "a1" even when EmployeeId is 3.
			Int32 employeeId = this.Employee?.Id ?? this.EmployeeId;
			String photoId = this.Employee?.Photo ?? this.PhotoId;

			// A zero or negative id or an empty photo key means there is nothing to look up, so
			// only the default picture, or nothing when DefaultPhotoUrl is null, is shown.
			if (employeeId <= 0 || String.IsNullOrEmpty(photoId))
			{
				if (this.DefaultPhotoUrl != null)
					this.PhotoSource = new BitmapImage(this.DefaultPhotoUrl);
				else
					this.PhotoSource = null;
			}
			else
			{
				// The photo key names the cache file, so a new key for the same employee gets a
				// new file instead of reusing the old picture.
				String localPath = Path.Combine(ClientProgram.Current.AppDataDirectory, "EmployeePhotos", $"{photoId}.png");

				if (File.Exists(localPath))
					this.PhotoSource = this.ImageFromLocal(localPath);
				else
				{
					if (this.DefaultPhotoUrl != null)
						this.PhotoSource = new BitmapImage(this.DefaultPhotoUrl);
					else
						this.PhotoSource = null;

					HttpResponseStream remoteStream = null;
					try
					{
						// The key is also sent as the timestamp query value, tying the request to
						// the same photo version as the cache file name.
						remoteStream = await AppStatus.Default.Rest.GetStreamAsync($"api/Employees/Photos/{employeeId}?timestamp={photoId}", false);
						// The properties may have changed while the request was pending; the photo
						// is saved and shown only if the key asked for is still current.
						if (this.Employee?.Photo == photoId || this.PhotoId == photoId)
						{
							if (remoteStream != null)
							{
								if (await this.SaveImageToLocalAsync(remoteStream.Stream, localPath))
								{
									this.PhotoSource = this.ImageFromLocal(localPath);
									remoteStream.Dispose();
								}
							}
						}
					}
					catch (Exception)
					{
						// A failed request or save also leaves the default picture up.
					}
					finally
					{
						// The response is released on every path, not only after a saved photo.
						remoteStream?.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Copies into a temporary file first and only then moves it into place under the lock, so
		/// the cache path never holds a half-written image; a failed copy returns false and leaves
		/// the cached file alone.
		/// </summary>
		private async Task<Boolean> SaveImageToLocalAsync(Stream sourceStream, String localPath)
		{
			String directory = Path.GetDirectoryName(localPath);
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			String tempfile = Path.GetTempFileName();

			try
			{
				using (var fs = new FileStream(tempfile, FileMode.Create, FileAccess.Write))
				{
					await sourceStream.CopyToAsync(fs);
				}
			}
			catch { return false; }

			lock (this.localFileLock)
			{ 
				if (File.Exists(localPath))
					File.Delete(localPath);
				File.Move(tempfile, localPath);
			}
			return true;
		}

		private ImageSource ImageFromLocal(String path)
        {
			FileStream localfileStream = null;
			try
			{

				if (String.IsNullOrEmpty(path) || !File.Exists(path))
				{
					if (this.DefaultPhotoUrl != null)
						return new BitmapImage(this.DefaultPhotoUrl);
					return null;
				}

				var retVal = new BitmapImage();
				lock (this.localFileLock)
				{
					using (localfileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
					{
						retVal.BeginInit();
						retVal.StreamSource = localfileStream;
						// OnLoad decodes the whole file during EndInit, so the stream can be
						// closed right away, and Freeze lets the image be used from any thread.
						retVal.CacheOption = BitmapCacheOption.OnLoad;
						retVal.EndInit();
						retVal.Freeze();
					}
				}
				return retVal;
			}
			finally
			{
				localfileStream?.Dispose();
			}

		}
	}
}
