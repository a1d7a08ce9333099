/*
 * Builds Spine skeleton data from a string supplied at runtime instead of from a text asset,
 * optionally parsing it on a background thread. SetSkeletonData stores the source text, an
 * atlas-based attachment loader and the scale under a lock. ParseSkeletonJson then reads the data
 * and passes it to InitializeWithData, and drops its temporary references afterwards. skeletonJSON
 * is set to a shared text asset loaded once from Resources by InitClass.
 */
using System;
using Spine;
using UnityEngine;

namespace Zenbenia.Unity.SpineUtil
{
	public class GSkeletonDataAsset : Spine.Unity.SkeletonDataAsset 
	{

		public static GSkeletonDataAsset New()
		{
			return ScriptableObject.CreateInstance<GSkeletonDataAsset> ();
		}
        /// <summary>
        /// The same lock guards both methods, so a background parse cannot overlap a new
        /// SetSkeletonData call that rewrites the fields.
        /// </summary>
        protected object            _locker  = new object();
        private static TextAsset    __text_asset_dummy;

        /// <summary>
        /// Retries the load on each call until it succeeds; an exception is swallowed and leaves
        /// the field null.
        /// </summary>
        public static void InitClass()
        {
            if(__text_asset_dummy==null)
            {
                try
                {
                    __text_asset_dummy = Resources.Load("text/empty") as TextAsset;
                }
                catch
                {

                }
            }
        }

        private string              _json;
        private bool                _isBinary;
        private float               _skeletonDataScale;
        private AttachmentLoader    _attachmentLoader;
        private SkeletonData        _loadedSkeletonData;
        
        public void SetSkeletonData(string s_json, bool isBinary = false, bool bUseThread=false)
		{
            InitClass();

            lock (_locker)
            {
                this._json              = s_json;
                this._isBinary          = isBinary;
                this.skeletonJSON       = __text_asset_dummy;

                // The loader and scale are captured here, so a parse already started is not
                // affected by later changes to atlases or scale.
                this._attachmentLoader      = new Spine.AtlasAttachmentLoader(GetAtlasArray());
                this._skeletonDataScale     = this.scale;
            }
            // With a thread, this method returns at once, and the asset may not be initialized
            // yet.
            if (bUseThread)
            {
                System.Threading.Thread thread = new System.Threading.Thread(ParseSkeletonJson);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                ParseSkeletonJson();
            }
		}

        private void ParseSkeletonJson()
        {
            lock (_locker)
            {
                try
                {
                    if (_isBinary)
                    {
                        // The string is turned into UTF-8 bytes before the binary reader sees it.
                        _loadedSkeletonData = ReadSkeletonData(System.Text.Encoding.UTF8.GetBytes(_json), _attachmentLoader, _skeletonDataScale);
                    }
                    else
                    {
                        _loadedSkeletonData = ReadSkeletonData(_json, _attachmentLoader, _skeletonDataScale);
                    }
                }
                catch (Exception)
                {
                    // On failure the fields stay set and InitializeWithData is not called.
                    return;
                }
                this.InitializeWithData(_loadedSkeletonData);

                // Cleared after initialization to release the source text and loader.
                this._json                  = null;
                this._loadedSkeletonData    = null;
                this._attachmentLoader      = null;
            }
        }
    }
}
