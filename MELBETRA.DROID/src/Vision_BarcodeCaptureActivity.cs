/*
 * Runs a camera preview with a barcode detector and ends the activity with the first barcode seen.
 * OnCreate sets this activity as the detector's processor and wraps the detector in a camera
 * source; the surface callbacks start and stop that source as the preview surface comes and goes.
 * Detections arrive on the detector's thread and are passed to the UI thread, where the
 * _barcodeFound flag lets exactly one result through before Finish. OnDestroy releases the camera
 * source.
 */
using Android.App;
using Android.Content;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Shows the camera and returns the first barcode it detects as the "SCANNED_BARCODE" extra
    /// with Result.Ok. Back returns without a result.
    /// </summary>
    [Activity(Label = "Scan Barcode")]
    public class Vision_BarcodeCaptureActivity : AppCompatActivity, ISurfaceHolderCallback, Detector.IProcessor
    {
        public const string AutoFocus = "AutoFocus";
        public const string UseFlash = "UseFlash";
        /// <summary>
        /// The extra name the caller reads the scanned value from.
        /// </summary>
        private const string BARCODE_RESULT_TAG = "SCANNED_BARCODE";

        private SurfaceView _surfaceView;
        private GraphicOverlay _graphicOverlay;
        private CameraSource _cameraSource;
        /// <summary>
        /// Read and set only inside RunOnUiThread, so checks for several frames run one after
        /// another on one thread and cannot both pass.
        /// </summary>
        private bool _barcodeFound;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Vision_BarcodeCaptureLayout);

            _surfaceView = FindViewById<SurfaceView>(Resource.Id.barcodeCaptureSurfaceView);
            _graphicOverlay = FindViewById<GraphicOverlay>(Resource.Id.barcodeCaptureGraphicOverlay);

            // The processor must be set and the camera source built before the surface callback is
            // added, since SurfaceCreated starts the source.
            BarcodeDetector detector = new BarcodeDetector.Builder(this).Build();
            detector.SetProcessor(this);
            _cameraSource = new CameraSource.Builder(this, detector).Build();

            // The camera starts only once the surface exists, through SurfaceCreated, not here.
            _surfaceView.Holder.AddCallback(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Releasing the camera source also releases its detector.
            _cameraSource.Release();
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // Starting needs a live surface; this is why the start waits for this callback.
            _cameraSource.Start(holder);
        }

        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
        {
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            // Stops frames when the preview surface goes away, for example when the activity
            // leaves the screen; SurfaceCreated starts it again on return.
            _cameraSource.Stop();
        }

        /// <summary>
        /// Called on the detector's thread for every camera frame; only the first barcode counts.
        /// </summary>
        public void ReceiveDetections(Detector.Detections detections)
        {
            // Frames with no barcode are ignored, so scanning simply continues.
            if (detections.DetectedItems.Size() == 0)
            {
                return;
            }

            // Only the first detected item is used; other barcodes in the same frame are dropped.
            Barcode barcode = (Barcode)detections.DetectedItems.ValueAt(0);
            // Frames keep arriving until Finish takes effect, so several queued callbacks may
            // reach the UI thread; the flag makes only the first one act.
            RunOnUiThread(() =>
            {
                if (_barcodeFound)
                {
                    return;
                }
                _barcodeFound = true;

                // Draws the found barcode on the overlay before the activity closes.
                BarcodeGraphic barcodeGraphic = new BarcodeGraphic(_graphicOverlay);
                _graphicOverlay.Add(barcodeGraphic);
                barcodeGraphic.UpdateItem(barcode);

                Intent data = new Intent();
                // The raw text of the barcode is what the caller receives.
                data.PutExtra(BARCODE_RESULT_TAG, barcode.RawValue);
                SetResult(Result.Ok, data);
                Finish();
            });
        }

        /// <summary>
        /// The processor holds no resources of its own; the detector is freed through the camera
        /// source in OnDestroy.
        /// </summary>
        public void Release()
        {
        }
    }
}
