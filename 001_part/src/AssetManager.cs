using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class AssetManager : MonoBehaviour {
	private static AssetManager _instance;
	private class Bundle {
		public List<string> assetRefs;
		public string path;
		public WWW www;
	}

	private class LoadRequest {
		public string assetRef;
		public AssetLoadFinished callback;
		public Bundle bundle;
	}

	public delegate void AssetLoadFinished(string asset_name, Object asset);

	private Uri _serverUri;
	private List<Bundle> _bundles = new List<Bundle>();
	private List<LoadRequest> _loadRequests = new List<LoadRequest>();
	/// <summary>
	/// Requests added since the last Update; moving them over only in Update means a callback never
	/// fires inside LoadAsset itself.
	/// </summary>
	private List<LoadRequest> _queuedLoads = new List<LoadRequest>();

	private AssetManager() {
		
	}

	public static string ManagedBundleDir {
		get { return "ManagedAssetBundles"; }
	}
	
	public static string BundleContentsBundleName {
		get { return "BundleContents"; }
	}
	
	public static string BundleExt {
		get { return ".unity3d"; }
	}

	public static AssetManager Inst {
		get {
			if (_instance == null) {
				GameObject go = new GameObject("AssetManager");
				_instance = go.AddComponent<AssetManager>();
			}
			return _instance;
		}
	}

	public bool Initialized { get; private set; }

	public int GetVersion() {
		return 1;
	}

	public bool AssetExists(string asset_ref) {
		foreach (Bundle bundle in _bundles) {
			if (bundle.assetRefs.Contains(asset_ref.ToLower())) {
				return true;
			}
		}
		return false;
	}

	public void LoadAsset(string asset_ref, AssetLoadFinished finished_cb) {
		asset_ref = asset_ref.ToLower();
		
		Bundle bundle_with_asset = null;
		// The loop does not break, so if several bundles list the ref the last one wins; if none
		// does, the request keeps a null bundle and gets a null asset next frame.
		foreach (Bundle bundle in _bundles) {
			if (bundle.assetRefs.Contains(asset_ref)) {
				bundle_with_asset = bundle;
			}
		}
		
		LoadRequest req = new LoadRequest();
		req.assetRef = asset_ref;
		req.callback = finished_cb;
		req.bundle = bundle_with_asset;
		_queuedLoads.Add(req);
	}
	
	private void Update() {
		// Force added loads to be asynchronous
		_loadRequests.AddRange(_queuedLoads);
		_queuedLoads.Clear();
		
		List<LoadRequest> finished_reqs = new List<LoadRequest>();

		foreach (LoadRequest req in _loadRequests) {
			Bundle bundle = req.bundle;			
			
			if (bundle == null) {
				finished_reqs.Add(req);
								
				req.callback(req.assetRef, null);
			}
			else if (bundle.www == null) {
				// Resolved relative to _serverUri, so under Uri rules a base without a trailing
				// slash has its last path segment replaced.
				Uri asset_uri = new Uri(_serverUri, ManagedBundleDir + "/" + bundle.path + BundleExt);
				// The WWW is stored on the shared Bundle, so later requests for the same bundle
				// wait on this one download instead of starting another.
				bundle.www = new WWW(asset_uri.ToString());
			} else if (bundle.www.isDone) {
				Object obj = null;
				if (bundle.www.error == null) {
					obj = bundle.www.assetBundle.Load(req.assetRef);
				}

				// Collected and removed after the loop, because removing from _loadRequests inside
				// the foreach would break its enumerator.
				finished_reqs.Add(req);
	
				req.callback(req.assetRef, obj);
			}
		}
	
		foreach (LoadRequest req in finished_reqs) {
			_loadRequests.Remove(req);
		}
	}

	public void StartInit(string server_url) {
		StartCoroutine(init(server_url));
	}
	
	private IEnumerator init(string server_url) {
		_serverUri = new Uri(server_url);
		Uri contents_uri = new Uri(_serverUri, ManagedBundleDir + "/" + BundleContentsBundleName + BundleExt);

		WWW www = new WWW(contents_uri.ToString());
		yield return www;
		
		// On error init stops with Initialized still false and _bundles empty, so every later
		// LoadAsset yields null.
		if (www.error != null) {
			yield break;
		}
		
		ListOfStringListHolder holder = www.assetBundle.mainAsset as ListOfStringListHolder;
		
		foreach (StringList asset_list in holder.stringLists) {
			Bundle bundle = new Bundle();
			bundle.path = asset_list.id;
			bundle.assetRefs = new List<string>(asset_list.strings);
			_bundles.Add(bundle);
		}
		
		// Safe to unload here because the ref lists were copied into new List instances above.
		www.assetBundle.Unload(true);
		
		Initialized = true;
	}

	public IEnumerator Shutdown() {
		MonoBehaviour.print("Shutting down AssetManager");
		foreach (Bundle bundle in _bundles) {
			if (bundle.www != null) {
				yield return bundle.www;
				if (bundle.www.assetBundle != null) {
					bundle.www.assetBundle.Unload(true);
				}
			}
		}
		_bundles.Clear();
	}

	public void DumpBundles() {
		foreach (Bundle bundle in _bundles) {
			foreach (string asset_ref in bundle.assetRefs) {
			}
		}
	}
}
