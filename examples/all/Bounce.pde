float x = 50, y = 50;
float dx = 1.5, dy = 2.0;
boolean paused = false;

void setup()
{
    size(200, 200);
}

void draw()
{
    background(30);
    if (!paused)
    {
        x += dx;
        y += dy;
        if (x < 10 || x > width - 10) dx = -dx;
        if (y < 10 || y > height - 10) dy = -dy;
    }
    fill(255, 120, 0);
    ellipse(x, y, 20, 20);
}

void mousePressed()
{
    paused = !paused;
}
