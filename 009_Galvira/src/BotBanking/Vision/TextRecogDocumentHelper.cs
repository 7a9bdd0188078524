/*
 * Copies an ML Kit text recognition result into the TextRecogDocument model, walking it top-down
 * from document to blocks, from each block to its lines and from each line to its elements,
 * keeping the recognizer's order at every level. Each level keeps its text and four corner points,
 * converted from integer Android points to System.Drawing.PointF by one shared helper. Barcodes
 * map onto the same element type, so barcode content can sit alongside recognized words.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Galvira.VisionML;
using Xamarin.Google.MLKit.Vision.Text;
using Android.Graphics;

namespace Galvira.BotBanking.Vision
{
    /// <summary>
    /// Helper class to wrap the Xamarin.Google.MLKit.Vision.Text data structures
    /// (e.g. Xamarin.Google.MLKit.Vision.Text.Text.TextBlock)
    /// in the corresponding TextRecogDocument structures.
    /// </summary>
    public static class TextRecogDocumentHelper
    {
        #region Public methods

        /// <summary>
        /// Convert the given Text into a TextRecogDocument.
        /// </summary>
        public static TextRecogDocument ConvertVisionDocument(Xamarin.Google.MLKit.Vision.Text.Text aVisionText, int nWidth, int nHeight)
        {
            // Width and height are not derived from the recognized text; the caller passes the
            // image size, and it is stored unchanged next to the blocks.
            System.Collections.Generic.List<TextRecogBlock> aTextBlockList;

            aTextBlockList = new System.Collections.Generic.List<TextRecogBlock>();
            // Each block is converted completely, including its lines and elements, before the
            // next one, and the resulting array keeps the recognizer's block order.
            foreach (Xamarin.Google.MLKit.Vision.Text.Text.TextBlock tVisionBlock in aVisionText.TextBlocks)
            {
                aTextBlockList.Add(ConvertVisionBlock(tVisionBlock));
            }

            TextRecogDocument tTextRecogDocument = new TextRecogDocument(aTextBlockList.ToArray(), nWidth, nHeight);
            return tTextRecogDocument;
        }

        /// <summary>
        /// Convert the given TextBlock into a TextRecogBlock.
        /// </summary>
        public static TextRecogBlock ConvertVisionBlock(Xamarin.Google.MLKit.Vision.Text.Text.TextBlock aVisionBlock)
        {
            // The block keeps both its full text and its per-line breakdown, so consumers can work
            // at either level.
            System.Drawing.PointF[] aCornerPoints = _ConvertCornerPoints(aVisionBlock.GetCornerPoints());
            System.Collections.Generic.List<TextRecogLine> aTextLineList;

            aTextLineList = new System.Collections.Generic.List<TextRecogLine>();
            foreach (Xamarin.Google.MLKit.Vision.Text.Text.Line tVisionLine in aVisionBlock.Lines)
            {
                aTextLineList.Add(ConvertVisionLine(tVisionLine));
            }

            TextRecogBlock tTextRecogBlock = new TextRecogBlock(aCornerPoints, aVisionBlock.Text, aTextLineList.ToArray());
            return tTextRecogBlock;
        }

        /// <summary>
        /// Convert the given Line into a TextRecogLine.
        /// </summary>
        public static TextRecogLine ConvertVisionLine(Xamarin.Google.MLKit.Vision.Text.Text.Line aVisionLine)
        {
            System.Drawing.PointF[] aCornerPoints = _ConvertCornerPoints(aVisionLine.GetCornerPoints());
            System.Collections.Generic.List<TextRecogElement> aTextElementList;

            aTextElementList = new System.Collections.Generic.List<TextRecogElement>();
            // Elements are the finest level; ConvertVisionElement copies only their text and
            // corners.
            foreach (Xamarin.Google.MLKit.Vision.Text.Text.Element tVisionElement in aVisionLine.Elements)
            {
                aTextElementList.Add(ConvertVisionElement(tVisionElement));
            }

            TextRecogLine tTextRecogLine = new TextRecogLine(aCornerPoints, aVisionLine.Text, aTextElementList.ToArray());
            return tTextRecogLine;
        }

        /// <summary>
        /// Convert the given Element into a TextRecogElement.
        /// </summary>
        public static TextRecogElement ConvertVisionElement(Xamarin.Google.MLKit.Vision.Text.Text.Element aVisionElement)
        {
            System.Drawing.PointF[] aCornerPoints = _ConvertCornerPoints(aVisionElement.GetCornerPoints());

            TextRecogElement tTextRecogElement = new TextRecogElement(aCornerPoints, aVisionElement.Text);
            return tTextRecogElement;
        }

        /// <summary>
        /// Convert the given Barcode into a TextRecogElement.
        /// </summary>
        public static TextRecogElement ConvertVisionBarcode(Xamarin.Google.MLKit.Vision.BarCode.Barcode aVisionBarcode)
        {
            System.Drawing.PointF[] aCornerPoints = _ConvertCornerPoints(aVisionBarcode.GetCornerPoints());

            // RawValue becomes the element text, so a barcode looks like a single recognized word
            // placed at the barcode's corner points.
            TextRecogElement tTextRecogElement = new TextRecogElement(aCornerPoints, aVisionBarcode.RawValue);
            return tTextRecogElement;
        }

        public static System.Drawing.PointF ConvertVisionPoint(Point tVisionPoint)
        {
            // Integer pixel coordinates widen to float without change, so (12, 30) becomes (12f,
            // 30f).
            System.Drawing.PointF tPoint = new System.Drawing.PointF(tVisionPoint.X, tVisionPoint.Y);
            return tPoint;
        }

        #endregion

        #region Private methods

        private static System.Drawing.PointF[] _ConvertCornerPoints(Point[] vVisionCornerPoints)
        {
            // The output always has exactly four corners: only the first four input points are
            // copied, and an input with fewer than four makes the indexing throw.
            System.Drawing.PointF[] aCornerPoints = new System.Drawing.PointF[4];
            for (int i = 0; i < 4; i ++)
            {
                aCornerPoints[i] = ConvertVisionPoint(vVisionCornerPoints[i]);
            }

            return aCornerPoints;
        }

        #endregion
    }
}
