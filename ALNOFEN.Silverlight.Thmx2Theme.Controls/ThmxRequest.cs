/*
 * A WebRequest for thmx URIs that yields theme XAML. BeginGetResponse serves a cached theme
 * through ThemeCacheManager unless the query asks for a reload. Otherwise it fetches the http form
 * of the URI, converts the body with ThemeConverter, and caches the XAML, or keeps it in memory if
 * caching fails. Each ThmxResponse is stored under its async result, which EndGetResponse looks
 * up. A failed fetch or conversion raises DownloadFailed and stores nothing, so EndGetResponse
 * returns null.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
	internal class ThmxRequest : WebRequest
	{
		private readonly Uri _requestUri;
		/// <summary>
		/// Maps each async result handed out by BeginGetResponse to its response. A result with no
		/// entry means the fetch or conversion failed.
		/// </summary>
		private Dictionary<IAsyncResult, ThmxResponse> _responses = new Dictionary<IAsyncResult, ThmxResponse>();
		public ThmxRequest(Uri uri)
		{
			_requestUri = uri;
		}

		#region WebRequest
		public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
		{
			// Contains is a plain substring test on the query, so forceThemeReload=1 anywhere in
			// it bypasses the cache even when the theme is cached.
			if (ThemeCacheManager.IsCached(_requestUri) && !_requestUri.Query.Contains("forceThemeReload=1"))
			{
				ThmxAsyncResult iar = new ThmxAsyncResult(callback){
					AsyncState = state,
					CompletedSynchronously = true
				};
				// The response is stored before IsCompleted is set, so a caller that ends the
				// request on completion finds it.
				_responses.Add(iar, new ThmxResponse(_requestUri));
				iar.IsCompleted = true;
				return iar;
			}
			else
			{
				ThmxAsyncResult iar = new ThmxAsyncResult(callback){
					AsyncState = state,
					IsCompleted = false,
					CompletedSynchronously = false
				};
				DownloadFile(iar);
				return iar;
			}
		}

		public override WebResponse EndGetResponse(IAsyncResult asyncResult)
		{
			if (!_responses.ContainsKey(asyncResult))
				return null;
			// ResponseRead is raised only here, and only when a response exists.
			OnResponseRead();
			return _responses[asyncResult];
		}

		public override void Abort()
		{
			throw new NotImplementedException();
		}

		public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
		{
			throw new NotImplementedException();
		}

		public override Stream EndGetRequestStream(IAsyncResult asyncResult)
		{
			throw new NotImplementedException();
		}

		public override WebHeaderCollection Headers
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public override string Method
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public override string ContentType
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public override Uri RequestUri
		{
			get
			{
				return _requestUri;
			}
		}		
		#endregion

		void DownloadFile(ThmxAsyncResult asyncResult)
		{
			//replace the thmx uri with http
			var uri = _requestUri.AbsoluteUri.Replace("thmx://", "http://").TrimEnd('/');
			
			// The scheme prefix is swapped and trailing slashes are trimmed before the inner
			// request is created.
			WebRequest request = WebRequest.Create(new Uri(uri));
			request.BeginGetResponse(iar =>
			{
				WebResponse response = null;
				try
				{
					response = request.EndGetResponse(iar);
				}
				catch
				{
					//failed to download
					OnDownloadFailed();
					// The result completes with no response, so EndGetResponse returns null.
					asyncResult.IsCompleted = true;
					return;
				}

				ThemeConverter converter = new ThemeConverter();
				Stream result = response.GetResponseStream();
				string xamlResult;
				try
				{
					xamlResult = converter.ConvertTheme(result);
				}
				catch
				{
					//not a theme that can be converted: failed like a download
					result.Close();
					OnDownloadFailed();
					asyncResult.IsCompleted = true;
					return;
				}
				result.Close();
				
				//try to save this to the cache
				if (ThemeCacheManager.CacheTheme(request.RequestUri, xamlResult))
				{
					//load it from the cache
					_responses.Add(asyncResult, new ThmxResponse(request.RequestUri));
				}
				else
				{
					//caching failed. Load it from memory
					MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xamlResult));
					_responses.Add(asyncResult, new ThmxResponse(memoryStream));
				}

				// Completion is flagged last, after the response is stored.
				asyncResult.IsCompleted = true;
			}, null);
		}

		public event EventHandler<PayloadEventArgs<Uri>> ResponseRead;
		protected virtual void OnResponseRead()
		{
			if (ResponseRead != null)
				ResponseRead(this, new PayloadEventArgs<Uri>(_requestUri));
		}

		public event EventHandler<PayloadEventArgs<Uri>> DownloadFailed;
		protected virtual void OnDownloadFailed()
		{
			if (DownloadFailed != null)
				DownloadFailed(this, new PayloadEventArgs<Uri>(_requestUri));
		}
	}
}
