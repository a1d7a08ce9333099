/*
 * Loads textures and Spine data from downloaded files, as the component behind CAPlay.rsc. When
 * pooling is requested, texture loaders are cached per full path. Spine data sets are always
 * cached per folder path. Setting a UITexture starts a coroutine that waits for the loader and
 * then assigns the texture. A Spine load runs in stages: the data set loads, then a coroutine
 * fetches each atlas texture through the pooled texture path and hands them over, and a
 * SkeletonDataAsset is filled in after the textures are in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.SpineUtil;

namespace CA {

/// <summary>
/// 받아둔 파일(CAPath.data_path)에서 텍스쳐와 스파인을 읽는다 (CAPlay.rsc).
/// 텍스쳐는 원하면 풀에 두고 다시 쓴다.
/// </summary>
public class CAResourceManager : GMonoBehaviour {

    /// <summary>
    /// Keyed by full path. A disposed entry is ignored and replaced on the next pooled request.
    /// </summary>
    private readonly Dictionary<string, GLoaderTexture> _pool_texture = new Dictionary<string, GLoaderTexture>();
    /// <summary>
    /// Keyed by the full folder path, which always ends with a slash.
    /// </summary>
    private readonly Dictionary<string, GSpineDataSet> _pool_spine = new Dictionary<string, GSpineDataSet>();

    #region Texture

    /// <summary> 텍스쳐 로더 (전체 경로). bPool 이면 풀에 두고 같은 경로는 다시 쓴다. </summary>
    public GLoaderTexture GetTexture(string s_path_full, bool bPool = false) {
        GLoaderTexture glt;
        // The pool is checked even when bPool is false, so an already pooled loader is returned
        // either way.
        if (_pool_texture.TryGetValue(s_path_full, out glt) && !glt.isDisposed) {
            return glt;
        }
        glt = new GLoaderTexture(s_path_full, true);
        // When not pooled, the new loader belongs to the caller and nothing here tracks it.
        if (bPool) {
            _pool_texture[s_path_full] = glt;
        }
        return glt;
    }

    public void RemoveTextureFromPool(GLoaderTexture glt) {
        // Linear search by reference. Returning right after Remove ends the enumeration before the
        // modified dictionary is iterated again. The loader itself is not disposed.
        foreach (KeyValuePair<string, GLoaderTexture> kv in _pool_texture) {
            if (kv.Value == glt) {
                _pool_texture.Remove(kv.Key);
                return;
            }
        }
    }

    /// <summary> 풀을 비운다. bDestroy 면 텍스쳐도 지운다. </summary>
    public void ClearTexturePool(bool bDestroy) {
        // Disposes every pooled loader, including ones already handed to callers. Those callers
        // will then see isDisposed.
        foreach (GLoaderTexture glt in _pool_texture.Values) {
            if (bDestroy) {
                glt.DisposeWithDestroy();
            } else {
                glt.Dispose();
            }
        }
        _pool_texture.Clear();
    }

    /// <summary>
    /// 텍스쳐를 읽어 UITexture 에 넣는다 (전체 경로). width, height 가 0 보다 크면 그 크기로.
    /// 다 되면 callback 을 부른다.
    /// </summary>
    public GLoaderTexture SetTextureFullPath(UITexture tx, string s_path_full, Action<GLoaderTexture> callback = null, int width = 0, int height = 0, bool bPool = true) {
        // Pooling defaults to true here, unlike GetTexture.
        GLoaderTexture glt = GetTexture(s_path_full, bPool);
        // Returns the loader at once, possibly before it has loaded. The texture is assigned later
        // by the coroutine on this component.
        StartCoroutine(CoroutineSetTexture(tx, glt, callback, width, height));
        return glt;
    }

    /// <summary> 게임 파일 경로 (data_path 아래) </summary>
    public GLoaderTexture SetTexture(UITexture tx, string s_path, Action<GLoaderTexture> callback = null, int width = 0, int height = 0) {
        // Resolves the relative path under the data path and always pools.
        return SetTextureFullPath(tx, CAPath.GetPathFile(s_path), callback, width, height);
    }

    public GLoaderTexture SetTextureThumbNail(UITexture tx, string s_tid, Action<GLoaderTexture> callback = null, int width = 0, int height = 0) {
        return SetTextureFullPath(tx, CAPath.GetPathFullThumb(s_tid), callback, width, height);
    }

    public GLoaderTexture SetTextureThumbNailAct(UITexture tx, string s_tid, Action<GLoaderTexture> callback = null, int width = 0, int height = 0) {
        return SetTextureFullPath(tx, CAPath.GetPathFullThumbAct(s_tid), callback, width, height);
    }

    public GLoaderTexture SetTextureBigImage(UITexture tx, string s_tid, Action<GLoaderTexture> callback = null, int width = 0, int height = 0) {
        return SetTextureFullPath(tx, CAPath.GetPathFullBigImage(s_tid), callback, width, height);
    }

    public GLoaderTexture SetTextureBuffIcon(UITexture tx, string s_name, Action<GLoaderTexture> callback = null, int width = 0, int height = 0) {
        return SetTextureFullPath(tx, CAPath.GetPathFullBuffIcon(s_name), callback, width, height);
    }

    private IEnumerator CoroutineSetTexture(UITexture tx, GLoaderTexture glt, Action<GLoaderTexture> callback, int width, int height) {
        // Checks once per frame until the loader reports completion.
        while (!glt.isComplete) {
            yield return null;
        }
        // Unity's null check also catches a destroyed widget. In that case the texture is not
        // assigned and callback is not called.
        if (tx == null) {
            yield break;
        }
        tx.mainTexture = glt.texture;
        // Zero or negative sizes keep the widget's current size.
        if (width > 0) {
            tx.width = width;
        }
        if (height > 0) {
            tx.height = height;
        }
        if (callback != null) {
            callback(glt);
        }
    }

    #endregion

    #region Spine

    /// <summary>
    /// 스파인 데이타 (data_path 아래 폴더). 읽은 뒤 atlas 의 텍스쳐까지 채운다.
    /// </summary>
    public GSpineDataSet LoadSpineData(string s_path, string s_fileName_atlas = "spine.atlas", string s_fileName_json = "spine.json", bool bWithThread = true) {
        // Adding the slash makes "a" and "a/" share one pool entry.
        string s_path_full = CAPath.GetPathFile(s_path.EndsWith("/") ? s_path : s_path + "/");

        GSpineDataSet sds;
        if (_pool_spine.TryGetValue(s_path_full, out sds) && !sds.isDisposed) {
            return sds;
        }
        sds = GSpineDataSet.NewFromFilePath(s_path_full, s_fileName_atlas, s_fileName_json, bWithThread);
        // The name keeps the caller's relative path, not the full path.
        sds.name = s_path;
        // Pooled before its textures load, so repeated calls during loading get the same set and
        // do not start a second texture coroutine.
        _pool_spine[s_path_full] = sds;

        StartCoroutine(CoroutineLoadSpineTextures(sds));
        return sds;
    }

    /// <summary> 스파인 데이타로 만든 SkeletonDataAsset. 다 읽으면 IsLoaded 가 된다. </summary>
    public GSkeletonDataAsset LoadSpineDataAsset(string s_path, bool bWithThread, string s_fileName_atlas, string s_fileName_json) {
        // Returned empty. CoroutineSetDataAsset fills it once the data set's textures are loaded.
        GSkeletonDataAsset sda = GSkeletonDataAsset.New();
        GSpineDataSet sds = LoadSpineData(s_path, s_fileName_atlas, s_fileName_json, bWithThread);
        StartCoroutine(CoroutineSetDataAsset(sda, sds));
        return sda;
    }

    public GSkeletonDataAsset LoadSpineDataAsset(string s_path, string s_fileName_atlas, string s_fileName_json) {
        // Defaults to threaded loading.
        return LoadSpineDataAsset(s_path, true, s_fileName_atlas, s_fileName_json);
    }

    private IEnumerator CoroutineLoadSpineTextures(GSpineDataSet sds) {
        while (!sds.isLoadedData) {
            yield return null;
        }
        GLoaderTexture[] arr_glt = new GLoaderTexture[sds.texture_count];
        for (int i = 0; i < arr_glt.Length; i++) {
            // All texture loads start before any waiting, so they proceed together. Pooling lets
            // sets that reference the same file share one loader.
            arr_glt[i] = GetTexture(sds.texture_filepath + sds.texture_filenames[i], true);
        }
        Texture[] textures = new Texture[arr_glt.Length];
        for (int i = 0; i < arr_glt.Length; i++) {
            // Waits for each loader in order, keeping textures aligned with texture_filenames.
            while (!arr_glt[i].isComplete) {
                yield return null;
            }
            textures[i] = arr_glt[i].texture;
        }
        sds.textures = textures;
        sds.CheckTextures();
    }

    private IEnumerator CoroutineSetDataAsset(GSkeletonDataAsset sda, GSpineDataSet sds) {
        while (!sds.isLoadedTexture) {
            yield return null;
        }
        GSpineFactory.SetSkeletonDataAsset(sda, sds);
    }

    #endregion
}

}
