// Standard deviation of the first TIME1 samples of the template (GetSTD_OL).

layout(std430, binding = 0) readonly buffer Sh { float sh[]; };
layout(std430, binding = 1) writeonly buffer Params { float shStd; };

void main()
{
    float mean = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        mean += sh[i];
    }
    mean /= float(TIME1);

    float std = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        float value = sh[i] - mean;
        std += value * value;
    }

    shStd = sqrt(std / float(TIME1 - 1));
}
