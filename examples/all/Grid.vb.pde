Sub setup()
    size(200, 200)
    noStroke()
End Sub

Sub draw()
    background(0)
    For x As Integer = 0 To width - 20 Step 20
        For y As Integer = 0 To height - 20 Step 20
            fill(x, y, mouseX)
            rect(x, y, 18, 18)
        Next
    Next
End Sub
