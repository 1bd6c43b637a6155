using System.Text;

namespace Simian_Uploader.DTO
{
/// <summary>
/// Encoding options for ffmpeg output. Width and height are the dimensions of the video.
/// </summary>
class DecodingOption
{
    //the width
    public double Width { get; set; }

    //the height
    public double Height { get; set; }

    //message on how large it will be
    public string Message { get; set; }

    /********************
     * "getter" methods *
     ********************/

    public string GetMessage()
    {
        // The casts drop fractions, so 1279.6 by 720 shows as "1279x720".
        return (int)this.Width + "x" + (int)this.Height;
    }

    /************************
     * Constructor Overload *
     ************************/

    public DecodingOption()
    {
        // Width and height of -1 mark the "Do not encode" choice rather than a real size.
        this.Width = -1;
        this.Height = -1;
        this.Message = "Do not encode";
    }
    public DecodingOption(double w, double h)
    {
        this.Width = w;
        this.Height = h;
        this.Message = this.GetMessage();
    }

    public override string ToString()
    {
        return Message;
    } 
}
}
