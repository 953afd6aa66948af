void setup()
{
    size(200, 200);
}

void draw()
{
    background(204);
    stroke(0);
    line(mouseX, 0, mouseX, height);
    line(0, mouseY, width, mouseY);
    fill(255);
    ellipse(mouseX, mouseY, 20, 20);
}
