// Stand-in for the FlickrNet library (Flickr web service client): the service is not reached here,
// so a user look-up finds the name as given and a photo search finds nothing. Only what the program calls.
using System;
using System.Collections.ObjectModel;

namespace FlickrNet
{
	public class Flickr
	{
		public Flickr(string apiKey, string sharedSecret)
		{
			ApiKey = apiKey;
			ApiSecret = sharedSecret;
		}

		public string ApiKey { get; set; }

		public string ApiSecret { get; set; }

		public FoundUser PeopleFindByUserName(string userName)
		{
			return new FoundUser { UserName = userName, UserId = string.Empty };
		}

		public PhotoCollection PhotosSearch(PhotoSearchOptions options)
		{
			return new PhotoCollection();
		}
	}

	public class FoundUser
	{
		public string UserId { get; set; }

		public string UserName { get; set; }
	}

	[Flags]
	public enum PhotoSearchExtras : long
	{
		None = 0,
		DateUploaded = 1,
		OriginalFormat = 2,
		Tags = 4,
		Geo = 8
	}

	public class PhotoSearchOptions
	{
		public string UserId { get; set; }

		public int Page { get; set; }

		public int PerPage { get; set; }

		public string Tags { get; set; }

		public PhotoSearchExtras Extras { get; set; }
	}

	public class PhotoCollection : Collection<Photo>
	{
	}

	public class Photo
	{
		public string PhotoId { get; set; }

		public string Title { get; set; }

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public DateTime DateUploaded { get; set; }

		public string ThumbnailUrl { get; set; }

		public string MediumUrl { get; set; }
	}
}
