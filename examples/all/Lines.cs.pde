void setup()
{
    size(200, 200);
    background(255);
}

void draw()
{
    stroke(random(255), random(255), random(255));
    line(random(width), random(height), random(width), random(height));
}
