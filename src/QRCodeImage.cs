/*
 * Renders a string as a QR code in a UI Image. SetImage replaces any running load with a new
 * LoadImage coroutine, which encodes the string with ZXing, copies the pixels into a texture,
 * wraps it in a sprite and assigns it. The string becomes the code's content and is not
 * downloaded. The coroutine yields only after all this work, so the image is built during the
 * SetImage call.
 */
using System.Collections;
using com.telbeno.common.log;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;


    public class QRCodeImage : MonoBehaviour
    {

        [SerializeField] Image targetImage;

        protected readonly ILog logger = LoggerFactory.getLogger(typeof(QRCodeImage));

        Coroutine loadRoutine;

        public void ClearQRCode()
        {
            targetImage.sprite = null;
        }

        public void SetImage(string url)
        {
            // Only one load routine is kept, and a previous one is stopped before a new one
            // starts.
            if (loadRoutine != null)
            {
                StopCoroutine(loadRoutine);
                loadRoutine = null;
            }

            loadRoutine = StartCoroutine(LoadImage(url));
        }

        IEnumerator LoadImage(string url)
        {
            BarcodeWriterPixelData qrcode = new BarcodeWriterPixelData();
            qrcode.Format = ZXing.BarcodeFormat.QR_CODE;
            // These sizes must match the 256 x 256 texture below. LoadRawTextureData needs exactly
            // 256 * 256 = 65,536 pixels of 4 bytes.
            qrcode.Options = new EncodingOptions { Width = 256, Height = 256, Margin = 1 };

            var encodedQR = qrcode.Write(url);
            Texture2D qrCodeTexture = new Texture2D(256, 256);
            qrCodeTexture.LoadRawTextureData(encodedQR.Pixels);
            // Apply uploads the loaded pixel data so the texture actually shows the new code.
            qrCodeTexture.Apply();

            Sprite newSprite = TextureToSprite(qrCodeTexture);

            targetImage.sprite = newSprite;

            logger.DEBUG(LogCategory.MAIN, "Pix instalation QR code generated");
            yield return null;
        }

        Sprite TextureToSprite(Texture2D texture)
        {
            // Uses the whole texture, with the pivot at its center.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
