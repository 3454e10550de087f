namespace WelviVia.Model.Ctrl
{
    // ElementBarcode2d.BarcodeType values, in the order DrawsBarcode2D reads them.
    public enum Barcode2DType
    {
        QrCode,
        DataMatrix,
        Pdf417,
    }
}
