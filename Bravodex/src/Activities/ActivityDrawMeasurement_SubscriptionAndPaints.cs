/*
 * Supplies the measurement drawing activity with a subscription flow and a set of reusable Skia
 * paints. A subscription-required dialog sends its three buttons to a help page, a subscription
 * email request through the phone web service, or a free-trial request. The free-trial request
 * runs on a background task and reports back on the UI thread, and a failed trial offers the email
 * path again. A separate method draws a white canvas with a bottom banner holding an image and two
 * fitted text lines. It then pages through a list of strings in two columns and returns the next
 * index to draw. The paint fields are created once per activity instance and shared by drawing
 * code across the class.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using SkiaSharp;
using SkiaSharp.Views.Android;
using System.Threading.Tasks;
using Bravodex.Classes;
using AndroidX.AppCompat.App;
using Android.Content.Res;
using Android.Views;
using PhoneAppWebService;
using System.IO;
using System.Globalization;
using Bravodex.Model;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Bravodex.Activities
{
    public partial class ActivityDrawMeasurement : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Carries two events that a guide step raises when it is entered and left, plus flags the
        /// step's owner reads. Subscribers attach to Setup and Cleanup, and ElementSetup and
        /// ElementCleanup fire them with empty arguments. With no subscribers, both calls do
        /// nothing because the invoke is null-conditional.
        /// </summary>
        internal class GuideStepSetup
        {
            public event EventHandler<EventArgs> Setup;
            public event EventHandler<EventArgs> Cleanup;
            internal bool TapThrough { get; set; }
            internal bool ForceTap { get; set; }
            public bool Option;

            public void ElementSetup()
            {
                // Handlers run synchronously on the calling thread, in the order they were
                // attached.
                Setup?.Invoke(this, new EventArgs());
            }

            public void ElementCleanup()
            {
                Cleanup?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Draws one page of strings and returns the index of the first string not yet drawn, so a
        /// caller can pass that value back as idxZero to draw the next page. Coordinates are
        /// centred, then scaled by Scale times 0.005, and every size below is in those units.
        /// Example: with Scale 200 the factor is 1, so a 1000 by 2000 pixel canvas spans 1000 by
        /// 2000 units, the band is 110 units tall, and up to 32 strings fit per page.
        /// </summary>
        private int SkiaCanvas_DrawSideLengths(SKCanvas canvas, int Width, int Height, int Scale, List<string> strings, int idxZero, string name)
        {
            SKColor skTransparent = SKColors.White;


            // Clear fills the whole canvas with white whatever transforms are set afterwards.
            canvas.Clear(skTransparent);

            //move to the center of the canvas
            canvas.Translate(Width / 2, Height / 2);

            //scale to so 100 = .5 Meters
            canvas.Scale(Scale);
            // Together with the previous call the net scale is Scale*0.005, so the divisions by
            // (Scale * 0.005f) below turn pixel sizes into these units; graphicsHeigt, 5.5% of the
            // height, is the band size used for the banner and for each text row.
            canvas.Scale(0.005f);

            //determin height of the graphic elements based on device dimentions
            float graphicsHeigt = Height / (Scale * 0.005f) * 0.055f;
            // Half the canvas height in scaled units. After the translate, y runs from
            // -bottomYoVal at the top edge to +bottomYoVal at the bottom edge, so topYoVal is the
            // full height and canvasWidth the full width.
            float bottomYoVal = (float)(Height / (Scale * 2 * 0.005f));
            float topYoVal = bottomYoVal * 2f;
            float canvasWidth = (float)Width / (Scale * 0.005f);

            // Paint for the paged strings; its size stays at 6 units, unlike the two banner paints
            // below, which are shrunk to fit.
            SKPaint textPaint = new SKPaint
            {
                Color = SKColors.Black,
                Style = SKPaintStyle.Fill,
                TextAlign = SKTextAlign.Left,
                TextSize = 6f,
                Typeface = typeface,
                TextEncoding = SKTextEncoding.Utf8,
                SubpixelText = true,
                IsAntialias = true
            };
            // First banner line, taken from a string resource. textPaint2 draws it and textPaint3
            // draws the name, and each is sized on its own.
            string ScreenPageText = GetString(Resource.String.App_ScreenPage_ACT_DRAW);

            SKPaint textPaint2 = new SKPaint
            {
                Color = SKColors.Black,
                Style = SKPaintStyle.Fill,
                TextAlign = SKTextAlign.Left,
                TextSize = 4f,
                Typeface = typeface,
                IsAntialias = true
            };
            SKPaint textPaint3 = new SKPaint
            {
                Color = SKColors.Black,
                Style = SKPaintStyle.Fill,
                TextAlign = SKTextAlign.Left,
                TextSize = 4f,
                Typeface = typeface,
                IsAntialias = true
            };


            // Banner text may use two-thirds of the width. The first line gets the upper 60% of
            // the banner height and the name gets the remaining 40%.
            float topWidthAvailable = canvasWidth * .67f;
            float topHeightAvailable = graphicsHeigt * .6f;
            float bottomHeightAvailable = graphicsHeigt - topHeightAvailable;
            // Placeholder bounds. MeasureText overwrites them with the tight box around the
            // glyphs, where Top is negative above the baseline.
            SKRect textBounds = new SKRect(0, 0, 1, 1);
            float textWidth = textPaint2.MeasureText(ScreenPageText);
            textPaint2.MeasureText(ScreenPageText, ref textBounds);

            // Shrinks the text in proportion so its advance width equals the available width.
            // Example: a width of 1000 gives 670 available, so a 900-unit measurement at size 4
            // becomes size 4*670/900, about 2.98, and is then remeasured.
            if (textWidth > topWidthAvailable)
            {
                textPaint2.TextSize = (textPaint2.TextSize * (float)topWidthAvailable) / (float)textWidth;
                textWidth = textPaint2.MeasureText(ScreenPageText);
                textPaint2.MeasureText(ScreenPageText, ref textBounds);
            }
            // A second proportional shrink applies if the glyph box is still taller than the upper
            // 60% band. Width fitting runs first, so a height shrink can only narrow the text
            // further.
            if (textBounds.Height > topHeightAvailable)
            {
                textPaint2.TextSize = (textPaint2.TextSize * (float)topHeightAvailable) / (float)textBounds.Height;
                textWidth = textPaint2.MeasureText(ScreenPageText);
                textPaint2.MeasureText(ScreenPageText, ref textBounds);
            }

            //--- Make the text of the name fit ---

            SKRect nameTextBounds = new SKRect(0, 0, 1, 1);
            float nameTextWidth = textPaint3.MeasureText(name);
            textPaint3.MeasureText(name, ref nameTextBounds);

            // Same width-then-height fitting, applied to the name against the same limits. The
            // name is drawn in the lower band but is still capped by the upper band's height.
            if (nameTextWidth > topWidthAvailable)
            {
                textPaint3.TextSize = (textPaint3.TextSize * (float)topWidthAvailable) / (float)nameTextWidth;
                nameTextWidth = textPaint3.MeasureText(name);
                textPaint3.MeasureText(name, ref nameTextBounds);
            }
            if (nameTextBounds.Height > topHeightAvailable)
            {
                textPaint3.TextSize = (textPaint3.TextSize * (float)topHeightAvailable) / (float)nameTextBounds.Height;
                nameTextWidth = textPaint3.MeasureText(name);
                textPaint3.MeasureText(name, ref nameTextBounds);
            }

            // Banner background: the primary dark colour resource at alpha 200 of 255, filling the
            // bottom band across the full width. The Android colour int is packed ARGB like
            // SKColor, so the cast keeps the channels.
            SKPaint fillPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor((uint)GetColor(Resource.Color.colorPrimaryDark)).WithAlpha(200), IsAntialias = true, };
            canvas.DrawRect(-canvasWidth / 2f, bottomYoVal - (float)graphicsHeigt, canvasWidth, (float)graphicsHeigt, fillPaint);

            // The drawable is decoded and converted to an SKBitmap on every call.
            SKBitmap skGraphicImage = Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Drawable.bravodex_scale_outline).ToSKBitmap();

            //resize graphic to fill space
            float newGraphicHeight = graphicsHeigt;
            // Scales the image so its height matches the band; the width follows the same ratio.
            float graphicResize = (float)(newGraphicHeight / skGraphicImage.Height);
            float graphicWidth = (float)(skGraphicImage.Width * graphicResize);
            //width resize if too wide
            if (graphicWidth > canvasWidth * .25f)
            {
                // Caps the drawn width at a quarter of the canvas width.
                graphicWidth = canvasWidth * .25f;
                newGraphicHeight = graphicResize * skGraphicImage.Height;
            }
            //Location of graphic
            float graphicStartX = (canvasWidth * .3f - graphicWidth) / 2 - canvasWidth / 2;
            // graphicTopY is the larger y, lower on screen. The image is centred vertically in the
            // banner, and graphicStartX, computed just above, centres it within the left 30% of
            // the canvas.
            float graphicTopY = bottomYoVal - (float)(graphicsHeigt - newGraphicHeight) / 2f;
            float graphicBottomY = graphicTopY - newGraphicHeight;

            // The image is stretched into the destination rectangle; a null paint means default
            // drawing settings.
            canvas.DrawBitmap(skGraphicImage, new SKRect(graphicStartX, graphicBottomY, graphicStartX + graphicWidth, graphicTopY), null);

            //text in canvas
            float textStart = bottomYoVal - graphicsHeigt + topHeightAvailable / 2 + textBounds.Height / 2 - (textBounds.Height + textBounds.Top);
            // textStart, computed above, places the baseline so the glyph box is centred in the
            // upper band: the band centre plus half the box height, minus the box bottom (Top +
            // Height). Subtracting the measured width right-aligns the text at 48.5% of the width
            // from centre.
            canvas.DrawText(ScreenPageText, canvasWidth * .485f - textWidth, textStart, textPaint2);

            // Same centring for the name, in the lower 40% band of the banner.
            textStart = bottomYoVal - graphicsHeigt + topHeightAvailable + bottomHeightAvailable / 2 + nameTextBounds.Height / 2 - (nameTextBounds.Height + nameTextBounds.Top);
            canvas.DrawText(name, canvasWidth * .485f - nameTextWidth, textStart, textPaint3);

            // Rows per column: the full height less two bands, divided by the band height and
            // truncated. Example: 2000 units with 110-unit bands gives (2000-220)/110 = 16.18, so
            // 16 rows.
            int approxCharsPerLine = (int)((topYoVal - 2f * graphicsHeigt) / graphicsHeigt);

            int linesInRow = 2;
            // Two columns per page, or fewer strings when fewer remain after idxZero. Example:
            // with 40 strings and 32 per page, idxZero 0 draws 32 and returns 32, then idxZero 32
            // draws the last 8 and returns 40.
            int numbersToDraw = approxCharsPerLine * linesInRow;
            int availableLeft = strings.Count - idxZero;
            if (availableLeft < numbersToDraw)
                numbersToDraw = availableLeft;

            // Rows start one band below the top edge. The first column sits 40% of the width left
            // of centre, and the second starts 10% right of centre.
            float yoVal = -bottomYoVal + graphicsHeigt;
            float xoVal = -(canvasWidth * .4f);
            float xoColoumnSpacing = canvasWidth * .1f;
            float yo = yoVal;
            float xo = xoVal;
            SKRect lineTextBounds = new SKRect(0, 0, 1, 1);
            for (int i = 0; i < numbersToDraw; i++)
            {
                textPaint.MeasureText(strings[i + idxZero], ref lineTextBounds);

                // The baseline sits at 67% of the row's band.
                textStart = yo + graphicsHeigt * .67f;
                canvas.DrawText(strings[i + idxZero], xo, textStart, textPaint);

                yo = yo + graphicsHeigt;

                //wrap to new column
                if (i + 1 == approxCharsPerLine)
                {
                    // After the last row of the first column, drawing jumps to the second column
                    // and back to the top row. This happens once, since linesInRow limits a page
                    // to two columns.
                    xo = xoColoumnSpacing;
                    yo = yoVal;
                }
            }

            // Index of the next undrawn string, for the caller to page forward with.
            return idxZero + numbersToDraw;
        }

        /// <summary>
        /// Offers three ways past a feature that needs a subscription: a help page, a subscription
        /// email request, or a free trial for subscriptionFeature. Every button sets keepVMDM to
        /// true before acting.
        /// </summary>
        private void ShowModeRequiresSubscriptionDialog(string subscriptionFeature)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle(Resource.String.ModeRequiresSubscriptionDialogTitle);
            alert.SetMessage(Resource.String.ModeRequiresSubscriptionDialogText);

            alert.SetPositiveButton(Resource.String.Learn_More, (s, e) =>
            {
                keepVMDM = true;
                OpenLearnMoreURL(GlobalItems.BravodexMode);
            });

            alert.SetNeutralButton(Resource.String.Purchase, (s, e) =>
            {
                keepVMDM = true;

                SendSubscriptionEmail();
            });

            alert.SetNegativeButton(Resource.String.FreeTrial_Title, (s, e) =>
            {
                keepVMDM = true;

                RequestFreeTrial(subscriptionFeature);
            });

            Dialog dialog = alert.Create();
            dialog.Show();

        }

        /// <summary>
        /// Asks the web service to send a subscription email for the selected module, then reports
        /// the outcome in a dialog. Both callers shown here reach it from dialog buttons, so the
        /// service call runs on the UI thread. sent becomes true only when a selected module has an
        /// ID above zero and the service returns non-null. A missing module, an ID of zero or any
        /// exception leads to the error dialog.
        /// </summary>
        private void SendSubscriptionEmail()
        {
            bool sent = false;
            // Trace lines collected while the request is built; they go to the analytics handler
            // along with any exception.
            List<String> logs = new List<string>();
            int moduleID = 0;

            try
            {
                var module = GlobalItems.GetSelectedModule();
                // Falls back to 0 when no module is selected, which skips the service call below.
                moduleID = module?.ModuleID ?? 0;
                logs.Add("module null? " + (module == null).ToString(CultureInfo.InvariantCulture));
                logs.Add("moduleID=" + moduleID.ToString(CultureInfo.InvariantCulture));

                if (moduleID > 0)
                {
                    PhoneAppWebService.PhoneAppWebService service = new PhoneAppWebService.PhoneAppWebService();
                    string subName = "Bravodex 3D";
                    logs.Add("subName=" + subName);

                    string tcURL = "https://www.vendor.example/pages/3d-terms-and-conditions";
                    logs.Add("tcURL=" + tcURL);

                    // The payment link carries the user ID from settings, the selected module ID
                    // and a fixed feature ID of 1.
                    string payURL = "https://payments.vendor.example/payment/index?user_id=" + 
                        GlobalItems.S.UserID_DB.ToString() + 
                        "&module_id=" + moduleID.ToString() +
                        "&feature_id=1";
                    logs.Add("payURL=" + payURL);

                    // Only a null response counts as failure; the content of a non-null response
                    // is not checked.
                    sent = service.SendSubscriptionEmail(subName, tcURL, payURL, (int)GlobalItems.S.UserID_DB) != null;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed. sent stays false, so the error dialog
                // follows.
                BravodexAnalytics.HandleException("ADM", "SendSubscriptionEmail", e, logs);
            }

            if (!sent)
            {
                string recipient = "support@vendor.example";
                
                //message box
                String Title = GetString(Resource.String.ModeRequiresSubscriptionDialogTitle);
                String Body = GetString(Resource.String.SubscriptionEmailErrorText);
                // Puts the support address in place of the %EMAIL% token in the resource text.
                Body = Body.Replace("%EMAIL%", recipient);

                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(Title);
                alert.SetMessage(Body);

                alert.SetNeutralButton(Resource.String.OK, (s, e) =>
                {
                    //Do nothing.
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
            else
            {
                //message box
                String Title = GetString(Resource.String.ModeRequiresSubscriptionDialogTitle);
                String Body = GetString(Resource.String.SubscriptionEmailSuccessDialogText);

                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle(Title);
                alert.SetMessage(Body);

                alert.SetNeutralButton(Resource.String.OK, (s, e) =>
                {
                    //Do nothing.
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
        }

        /// <summary>
        /// Requests a free trial for the named subscription on a background task, which keeps the
        /// network calls off the UI thread; every UI update is sent back with RunOnUiThread. The
        /// task is created and started at once and is not awaited, so this method returns
        /// immediately.
        /// </summary>
        private void RequestFreeTrial(string subscription)
        {
            Task newTask = new Task(() =>
            {
                bool success = false;
                try
                {
                    var service = new PhoneAppWebService.PhoneAppWebService();

                    int moduleID = 0;

                    // Picks the first stored module whose Name equals the connected device name;
                    // Find returns null when none matches.
                    BravodexModule module = GlobalItems.Bravodexs.Find(item => item.Name == GlobalItems.S.BleDeviceName);
                    // A null module throws here, and the catch leaves moduleID at 0.
                    try { moduleID = module.ModuleID; }
                    catch (Exception)
                    {
                        moduleID = 0;
                    }

                    // With a null module the lifted comparison is false, so the check is skipped.
                    // For a module ID below 22, the service's module check supplies a new ID,
                    // which is stored on the module and written out with the whole list. If a key
                    // is missing or the conversion fails, the exception is swallowed and the
                    // earlier ID stays in use.
                    if (module?.ModuleID < 22)
                    {
                        //check module and get module id to identify algorithm requirement information
                        var check = service.CheckModule(module.SerialNumber, (int)GlobalItems.S.UserID_DB);
                        // important data available for module
                        if (check != null)
                        {
                            //failure possible at each node
                            try
                            {
                                moduleID = (int)(check["result"]["id"]);
                                module.ModuleID = moduleID;
                                BravodexModuleExtensions.Export(GlobalItems.Bravodexs);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // moduleID may be 0 when no module matched; the request is still sent.
                    var requestFreeTrial = service.RequestFreeTrial((int)GlobalItems.S.UserID_DB, subscription, moduleID);

                    if (requestFreeTrial != null)
                    {
                        // A result of 1 counts as a grant. The user's features are then refreshed
                        // and the subscription is tested again, and success needs both.
                        if ((int)requestFreeTrial["result"] == 1)
                        {
                            GlobalItems.UpdateBravodexFeaturesForUser(true);

                            if (GlobalItems.TestBravodexFeature(subscription))
                            {
                                success = true;
                                this.RunOnUiThread(() =>
                                {
                                    Toast.MakeText(this, Resource.String.FreeTrial_Success, ToastLength.Long).Show();
                                });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    BravodexAnalytics.HandleException("MainActivity", "RequestFreeTrial", e);
                }


                // Reached on a null response, a result other than 1, a feature still missing after
                // the refresh, or any exception.
                if (!success)
                {
                    this.RunOnUiThread(() =>
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetTitle(Resource.String.FreeTrial_Title);
                        String text = GetString(Resource.String.FreeTrial_FailedMessage);
                        String emailText = GetString(Resource.String.FreeTrial_EmailNumber);
                        // Fills %EMAIL% with the text of a separate string resource.
                        text = text.Replace("%EMAIL%", emailText);
                        builder.SetMessage(text);

                        // Contact Support falls back to the email request path.
                        builder.SetPositiveButton(Resource.String.Contact_Support, (sender, e) =>
                        {
                            SendSubscriptionEmail();
                        });

                        builder.SetNeutralButton(Resource.String.Okay, (sender, e) =>
                        {
                            //do nothing
                        });

                        builder.SetCancelable(true);

                        AlertDialog alertDialog = builder.Create();
                        alertDialog.Show();
                    });
                }
            });
            // Exceptions inside the lambda are caught there, so none are left on the task.
            newTask.Start();
        }

        private void OpenLearnMoreURL(BravaFen.BravodexModes Mode)
        {
            //Donot show Ad for a week
            GlobalItems.S.ShowAdBravodexOneAfterDate = DateTime.Now.AddDays(7.0);
            // The ad date is saved before the page opens, so the seven-day delay holds even if the
            // user leaves the app.
            GlobalItems.S.Save();

            // When user taps the learn more button, go to pro website page
            string url = GetString(Resource.String.App_Page_D_Website);

            // Now //Launch Web Page
            UtilityClass.OpenURL(this, url);
        }

        /// <summary>
        /// Three label views and three value views, filled elsewhere; every entry starts as null.
        /// </summary>
        TextView[] m_TV_Labels = new TextView[3];
        TextView[] m_TV_Values = new TextView[3];

        #region Public Variables
        /// <summary>
        /// Stores the tap locations until points have been recorded
        /// </summary>
        private List<double[]> PointTapLocs = new List<double[]>();

        /// <summary>
        /// Starts at -1 until a point count is set.
        /// </summary>
        public int NumberOfPoints = -1;

        #endregion

        #region Private Variables

        private bool flagAutoStartAllowed = true; //false if it is the second mode start since opening?

        #region Measurement Variables
        private SKSize CanvasSize = new SKSize(1f, 1f);
        private float CanvasScale = 1f;
        /// <summary>
        /// Pointer IDs start at -1, a value no Android touch pointer has, which marks that no
        /// pointer is tracked.
        /// </summary>
        private int mPtrID1 = -1;
        private int mPtrID2 = -1;

        // Scale
        private float mScale = 1f;
        /// <summary>
        /// Separate accumulated zoom for the 2D and 3D views, both starting at 1.
        /// </summary>
        private float mScaleTot2D = 1f;
        private float mScaleTot3D = 1f;

        // Translation Matrix
        private SKMatrix mMatrix = SKMatrix.MakeIdentity();
        /// <summary>
        /// Each transform is paired with an inverse, and both start as identity; the pair only
        /// stays consistent while both are updated together.
        /// </summary>
        private SKMatrix mMatrixInv = SKMatrix.MakeIdentity();
        private SKMatrix mMatrix3D = SKMatrix.MakeIdentity();
        private SKMatrix mMatrix3DInv = SKMatrix.MakeIdentity();
        #endregion

        #region Paint for Canvas WhiteStroke
        /// <summary>
        /// Paints in this group suit a dark background. All of them are created once per activity
        /// instance and reused across frames.
        /// </summary>
        private SKPaint whiteStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.White,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        private SKPaint whiteFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.White,
            IsAntialias = true,
        };
        private SKPaint highlightFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.GreenYellow,
            IsAntialias = true,
        };
        /// <summary>
        /// A dash of 1 on and 3 off with round caps 2 wide gives a dotted line. riseLineStrokePaint
        /// below uses 1 on and 1 off for denser dots.
        /// </summary>
        private SKPaint lastLegStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.LightGray,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
            PathEffect = SKPathEffect.CreateDash(new float[] { 1, 3 }, 0),
        };
        private SKPaint riseLineStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.LightGray,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
            PathEffect = SKPathEffect.CreateDash(new float[] { 1, 1 }, 0),
        };
        private SKPaint groundPointFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.LightGray,
            IsAntialias = true,
        };
        #endregion
        #region Paint for Canvas White Background

        /// <summary>
        /// Same roles as the white group, in gray and teal for drawing on a white background.
        /// </summary>
        private SKPaint blackStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.DimGray,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        private SKPaint blackFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.DimGray,
            IsAntialias = true,
        };
        private SKPaint highlightOnWhiteFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(0, 164, 130),
            IsAntialias = true,
        };
        private SKPaint lastLegOnWhiteStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.DarkGray,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
            PathEffect = SKPathEffect.CreateDash(new float[] { 1, 3 }, 0),
        };
        #endregion

        #region Paint for Origin Axis
        private SKPaint greenStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.GreenYellow,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        private SKPaint redStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Red,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        private SKPaint yellowStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Gold,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };

        /// <summary>
        /// The colour is read from the application context when the activity object is constructed,
        /// so that context must exist by then; selectedLineStrokePaint does the same.
        /// </summary>
        private SKPaint selectedPointStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = new SKColor((uint)Android.App.Application.Context.GetColor(Resource.Color.colorPrimary)),
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        /// <summary>
        /// The soft variants below are lighter tints of the red, gold and blue stroke colours.
        /// </summary>
        private SKPaint blueStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = new SKColor(0, 191, 255, 255),
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        private SKPaint redSoftStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = new SKColor(255, 160, 160),
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        private SKPaint yellowSoftStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = new SKColor(255, 243, 180),
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        private SKPaint blueSoftStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = new SKColor(180, 237, 255, 255),
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };

        private SKPaint selectedLineStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = new SKColor((uint)Android.App.Application.Context.GetColor(Resource.Color.colorPrimary)),
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round,
            IsAntialias = true,
        };
        #endregion
        #region Paint for Solid Color Points

        /// <summary>
        /// Fill versions of the stroke colours above, for solid points.
        /// </summary>
        private SKPaint redFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Red,
            IsAntialias = true,
        };
        private SKPaint redSoftFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(255, 160, 160),
            IsAntialias = true,
        };
        private SKPaint yellowFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Gold,
            IsAntialias = true,
        };
        private SKPaint yellowSoftFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(255, 243, 180),
            IsAntialias = true,
        };
        private SKPaint blueFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(0, 191, 255, 255),
            IsAntialias = true,
        };
        private SKPaint blueSoftFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(180, 237, 255, 255),
            IsAntialias = true,
        };
        private SKPaint lightGrayFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.LightGray,
            IsAntialias = true,
        };
        #endregion

        #endregion
    }
}
